// Stand-in for the game's online server, which is not in this code: a plain UDP server that reads
// the clients' packets (PlayerControler, SimulatePlayer) and keeps the players, their life, the
// drones and the missiles. Usage: GameServer [port, default 9300] [drones, default 2]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Compressor;

public static class GameServer
{
	// The text the clients build their compressor from.
	public const string compressorText = "1234567890abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ.*@- |_+,!&%=/#;?()786;192736;0;192711;224;-2;21;1;3;100;1;0#147;92878;0;105878;0;0;0;1;0;100;0;0#412;271216;0;139784;0;0;0;1;0;100;0;0#627;164216;0;279216;0;0;0;1;0;100;0;0#952;99878;0;210122;0;0;0;1;0;100;0;0#806;193122;0;27761;0;0;0;1;0;100;0;0#664;250405;0;259405;0;0;0;1;0;100;0;0#429;146878;0;280878;0;0;0;1;0;100;0;0#518;186878;0;291878;0;0;0;1;0;100;0;0#122;279878;0;273122;0;0;0;1;0;100;0;0#304;151122;0;263122;0;0;0;1;0;100;0;0#98;112779;0;309779;0;0;0;1;0;100;0;0#576;126779;0;76221;0;0;0;1;0;100;0;0#882;24221;0;205779;0;0;0;1;0;100;0;0#486;171221;0;35221;0;0;0;1;0;100;0;0#587;340872;0;230872;0;0;0;1;0;100;0;0#187;329779;0;237779;0;0;0;1;0;100;0;0#693;233559;0;341441;0;0;0;1;0;100;0;0#588;302221;0;164779;0;0;0;1;0;100;0;0#422;235868;0;277132;0;0;0;1;0;100;0;0#182;236221;0;329779;0;0;0;1;0;100;0;0#853;206439;0;315439;0;0;0;1;0;100;0;0#534;59439;0;174561;0;0;0;1;0;100;0;0#894;266561;0;253561;0;0;0;1;0;100;0;0#155;182561;0;194439;0;0;0;1;0;100;0;0#308;86024;0;147976;0;0;0;1;0;100;0;0#917;135829;0;188829;0;0;0;1;0;100;0;0#11;100024;0;184976;0;0;0;1;0;100;0;0#389;123171;0;147829;0;0;0;1;0;100;0;0#986;224976;0;93024;0;0;0;1;0;100;0;0#126;245442;0;329558;0;0;0;1;0;100;0;0#224;136209;0;72791;0;0;0;1;0;100;0;0#961;202944;0;64056;0;0;0;1;0;100;0;0#326;275791;0;132791;0;0;0;1;0;100;0;0#840;319056;0;125944;0;0;0;1;0;100;0;0#551;308209;0;225791;0;0;0;1;0;100;0;0#971;197791;0;332791;0;0;0;1;0;100;0;0#552;174791;0;140791;0;0;0;1;0;100;0;0#************************************************";

	class Player
	{
		public int number, uid, secure, life = 100, team, robot = 1;
		public string name = string.Empty;
		public string[] state;
		public DateTime heard, died;
	}

	class Drone
	{
		public int uid, life = 100;
		public DateTime died;
	}

	class Missile
	{
		public string id, record;
		public DateTime launched;
	}

	static List<Player> players = new List<Player>();
	static List<Drone> drones = new List<Drone>();
	static List<Missile> missiles = new List<Missile>();
	static DateTime start = DateTime.UtcNow;

	public static void Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : 9300;
		int droneCount = args.Length > 1 ? int.Parse(args[1]) : 2;
		// Players draw their UID from 10 up, so 1 to 9 are free for the drones.
		for (int i = 0; i < droneCount; i++) drones.Add(new Drone { uid = i + 1 });
		CompressorTree compress = new CompressorTree();
		compress.Build(compressorText);
		Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
		socket.Bind(new IPEndPoint(IPAddress.Any, port));
		Console.WriteLine("game server on UDP " + port + " with " + droneCount + " drones");
		byte[] data = new byte[65536];
		while (true)
		{
			EndPoint client = new IPEndPoint(IPAddress.Any, 0);
			int size;
			try
			{
				size = socket.ReceiveFrom(data, ref client);
			}
			catch (SocketException)
			{
				continue;
			}
			string text = Encoding.ASCII.GetString(data, 0, size);
			string answer = text == "PING" ? players.Count.ToString() : Answer(compress.DecodeFromBytes(data, size), DateTime.UtcNow);
			if (answer != null) socket.SendTo(Encoding.UTF8.GetBytes(answer), client);
		}
	}

	// "fields*hits*removals*missiles*identity*"
	static string Answer(string packet, DateTime now)
	{
		string[] sections = packet.Split('*');
		string[] f = sections[0].Split(';');
		int number, uid;
		if (f.Length < 13 || !int.TryParse(f[0], out number) || !int.TryParse(f[1], out uid)) return null;
		Player player = players.Find(p => p.uid == uid);
		if (player == null)
		{
			player = new Player { uid = uid, number = players.Count == 0 ? 1 : players[players.Count - 1].number + 1, secure = new Random().Next(1000) };
			players.Add(player);
			Console.WriteLine("player " + uid + " registered as number " + player.number);
		}
		player.heard = now;
		if (number == 0) return "!;" + player.number + ";" + player.secure;

		player.state = f;
		if (sections.Length > 4 && sections[4].Length > 0)
		{
			string[] identity = sections[4].Split(';');
			player.name = identity[0];
			if (identity.Length > 7)
			{
				int.TryParse(identity[1], out player.robot);
				int.TryParse(identity[7], out player.team);
			}
		}
		if (sections.Length > 1) Hits(sections[1], now);
		if (sections.Length > 3) Launches(sections[3], now);
		Update(now);

		StringBuilder answer = new StringBuilder();
		foreach (Player p in players)
		{
			if (p.state == null) continue;
			string[] s = p.state;
			answer.Append(p.uid + ";" + s[2] + ";" + s[3] + ";" + s[4] + ";" + s[5] + ";" + s[6] + ";" + s[7] + ";" + s[8] + ";" + s[9] + ";"
				+ (p.life > 0 ? p.life : -1) + ";" + s[11] + ";" + s[12] + ";" + p.name + ";" + p.team + ";" + p.robot + "#");
		}
		answer.Append('*');
		double seconds = (now - start).TotalSeconds;
		for (int i = 0; i < drones.Count; i++)
		{
			// steady circles of 20 units round the start area, 12 units up
			double angle = seconds * 0.3 + i * 2 * Math.PI / drones.Count;
			double yaw = Math.Atan2(-Math.Sin(angle), Math.Cos(angle)) * 180 / Math.PI;
			answer.Append(string.Format(CultureInfo.InvariantCulture, "{0};{1};12000;{2};0;{3};0;{4};0#", drones[i].uid,
				(int)((240 + 20 * Math.Cos(angle)) * 1000), (int)((260 + 20 * Math.Sin(angle)) * 1000), (int)(yaw * 1000), Math.Max(drones[i].life, 0)));
		}
		answer.Append('*');
		foreach (Missile m in missiles) answer.Append(m.record + "#");
		answer.Append('*');
		return answer.ToString();
	}

	// "UID;damage#..." lowers the life of that player or drone.
	static void Hits(string section, DateTime now)
	{
		foreach (string hit in section.Split('#'))
		{
			string[] h = hit.Split(';');
			int uid, damage;
			if (h.Length < 2 || !int.TryParse(h[0], out uid) || !int.TryParse(h[1], out damage)) continue;
			Player player = players.Find(p => p.uid == uid);
			Drone drone = drones.Find(d => d.uid == uid);
			if (player != null && player.life > 0)
			{
				player.life -= damage;
				if (player.life > 0) continue;
				player.died = now;
				Console.WriteLine("player " + uid + " died");
			}
			else if (drone != null && drone.life > 0)
			{
				drone.life -= damage;
				if (drone.life > 0) continue;
				drone.died = now;
				Console.WriteLine("drone " + uid + " destroyed");
			}
		}
	}

	// "id;x;y;z;rx;ry;rz#...", each launch arriving on several packets.
	static void Launches(string section, DateTime now)
	{
		foreach (string record in section.Split('#'))
		{
			string[] m = record.Split(';');
			if (m.Length < 7 || missiles.Exists(x => x.id == m[0])) continue;
			missiles.Add(new Missile { id = m[0], record = record, launched = now });
		}
	}

	static void Update(DateTime now)
	{
		foreach (Player p in players)
		{
			if (p.life > 0 || (now - p.died).TotalSeconds < 5) continue;
			p.life = 100;
			Console.WriteLine("player " + p.uid + " revived");
		}
		players.RemoveAll(p => (now - p.heard).TotalSeconds > 10);
		drones.RemoveAll(d => d.life <= 0 && (now - d.died).TotalSeconds > 3);
		missiles.RemoveAll(m => (now - m.launched).TotalSeconds > 3);
	}
}

/*
 * Exercises the networking over UDP on loopback addresses: the packet compressor's round trip, the
 * UDP client's replies and KO, a bot's registration and signed frames, the choice of region by
 * ping, and the game server run in a dotnet process of its own. Responder answers on the remote
 * side through the function it is given, and its Packets hold what arrived, which the scene tests
 * read after driving frames with Play.Until. The scene tests call Engine.Clear before and after
 * their work, and the region test restores the static MenuControler.serverIP. The two server tests
 * talk to the process through RunServer and Ask.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Compressor;
using UnityEngine;
using Xunit;

public class NetworkTests
{
	[Fact]
	public void CompressorGivesBackEachPacketExactly()
	{
		// n runs up to packet.Length inclusive, so the empty prefix, every partial packet and the
		// whole packet each make one round trip.
		string packet = "5;4321;240000;5000;260000;-12;3;90;2;8;100;1;3;9;12*77;1#77;1#*4321;*-5123;241000;4800;262000;3000;359000;0#*LinuxPlayer;1;0;0;0;0;0;0*";
		// A second tree built from GameServer.compressorText decodes what Responder.tree encodes,
		// so the two sides agree only if the same text yields the same tree.
		CompressorTree other = new CompressorTree();
		other.Build(GameServer.compressorText);
		for (int n = 0; n <= packet.Length; n++)
		{
			byte[] bytes = Responder.tree.EncodeToBytes(packet.Substring(0, n));
			Assert.Equal(packet.Substring(0, n), other.DecodeFromBytes(bytes, bytes.Length));
		}
		// Integer division: the encoded bytes must be fewer than three quarters of the packet's
		// character count.
		Assert.True(Responder.tree.EncodeToBytes(packet).Length < packet.Length * 3 / 4);
	}

	[Fact]
	public void ClientGetsTheWholeReplyOrKO()
	{
		string longReply = new string('7', 6000);
		// The handler gives null for "quiet", and the client is expected to report that silence as
		// a reply starting with KO, as it does again once the server is disposed.
		using (Responder server = new Responder(p => p == "quiet" ? null : longReply, decode: false))
		{
			ClientUDP client = new ClientUDP("127.0.0.1", server.port);
			client.ConnectToServer(300);
			Assert.Equal(longReply, Encoding.UTF8.GetString(client.ExchangeData(Encoding.UTF8.GetBytes("hello"))));
			Assert.StartsWith("KO", Encoding.UTF8.GetString(client.ExchangeData(Encoding.UTF8.GetBytes("quiet"))));
			server.Dispose();
			Assert.StartsWith("KO", Encoding.UTF8.GetString(client.ExchangeData(Encoding.UTF8.GetBytes("hello"))));
		}
	}

	[Fact]
	public void BotRegistersThenSignsItsFrames()
	{
		int answers = 0;
		StringWriter log = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(log);
		// Console output is captured because the bot's uid is read from it: the first line, cut at
		// its first colon.
		Engine.Clear();
		// Only the first packet is answered with the handshake "!;7;3"; each later one gets a mech
		// record for UID 77 followed by two empty sections.
		using (Responder server = new Responder(p => answers++ == 0 ? "!;7;3" : Play.Mech(77, Vector3.zero) + "**", port: 9300))
		{
			Scenes.Bots(1);
			Play.Until(() => server.Packets.Length > 20);
			Console.SetOut(console);
			string uid = log.ToString().Split('\n')[0].Split(':')[0];
			// Each frame is the first '*' section of a packet, split into its ';' fields.
			string[][] frames = server.Packets.Select(p => p.Split('*')[0].Split(';')).ToArray();
			Assert.Equal("0", frames[0][0]);
			foreach (string[] f in frames)
			{
				Assert.Equal(uid, f[1]);
				Assert.InRange(int.Parse(f[2]), -1000, 1001000);
				Assert.InRange(int.Parse(f[4]), -1000, 1001000);
			}
			string[] last = frames[^1];
			// The handshake's 7 becomes the first field of later frames and its 3 enters the
			// checksum in field 13. Example: uid 10, fields 240000 and 260000 give sum 500013, and
			// 7 + 3·1 + 1 = 11.
			int sum = 3 + int.Parse(uid) + int.Parse(last[2]) + int.Parse(last[4]);
			Assert.Equal("7", last[0]);
			Assert.Equal((sum % 13 + 3 * (sum % 2) + sum % 4).ToString(), last[13]);
		}
		Engine.Clear();
	}

	[Fact]
	public void PingServerPicksTheFastestRegionUnderThreeHundredPlayers()
	{
		int[] delays = { 30, 5, 45, 60 };
		string asiaPlayers = "10";
		Responder[] regions = new Responder[4];
		for (int i = 0; i < 4; i++)
		{
			int delay = delays[i];
			regions[i] = new Responder(p => { Thread.Sleep(delay); return delay == 5 ? asiaPlayers : "10"; }, "127.0.0." + (i + 2), 9300, false);
		}
		try
		{
			Engine.Clear();
			MenuControler.serverIP = "menu";
			// Europe (127.0.0.6) never answers, and no other test binds it; Asia is 127.0.0.3.
			Scenes.Regions(new[] { "127.0.0.6", "127.0.0.2", "127.0.0.3", "127.0.0.4", "127.0.0.5" });
			Assert.True(Play.Until(() => MenuControler.serverIP == "127.0.0.3"));
			// Once the fastest region reports 300 players, serverIP is expected to stay "menu"
			// after being reset, and again once every region has stopped answering.
			asiaPlayers = "300";
			Play.Until(() => false, 1.5);
			MenuControler.serverIP = "menu";
			Play.Until(() => false, 1.5);
			Assert.Equal("menu", MenuControler.serverIP);
			foreach (Responder r in regions) r.Dispose();
			Play.Until(() => false, 3);
			Assert.Equal("menu", MenuControler.serverIP);
		}
		finally
		{
			foreach (Responder r in regions) r.Dispose();
			Engine.Clear();
		}
	}

	// Server as the example starts it, in a process of its own: its socket and thread never end.
	static string RunServer(Func<UdpClient, string> exchanges)
	{
		// Each run gets a fresh temporary directory as the working directory, which is where
		// test.log is read from afterwards.
		string dir = Directory.CreateTempSubdirectory().FullName;
		ProcessStartInfo start = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardInput = true };
		start.ArgumentList.Add(typeof(Scenes).Assembly.Location);
		start.ArgumentList.Add("server");
		using (Process server = Process.Start(start))
		using (UdpClient client = new UdpClient())
		{
			try
			{
				client.Connect("127.0.0.1", 9300);
				client.Client.ReceiveTimeout = 200;
				// Polls PING up to 50 times, 100 ms apart plus the 200 ms receive timeout, until
				// the server answers "0"; if it never does, the exchanges still run.
				for (int i = 0; i < 50 && Ask(client, "PING") != "0"; i++) Thread.Sleep(100);
				// The exchanges' result comes before the "|" and the server's log after it, so an
				// empty result makes the string start with "|".
				return exchanges(client) + "|" + File.ReadAllText(Path.Combine(dir, "test.log"));
			}
			finally
			{
				// Kill is needed because the server process never exits by itself.
				server.Kill();
			}
		}
	}

	/// <summary>
	/// One datagram out and one in; a receive timeout or an unreachable port raises
	/// SocketException, which is turned into "KO".
	/// </summary>
	static string Ask(UdpClient client, string text)
	{
		try
		{
			client.Send(Encoding.UTF8.GetBytes(text));
			IPEndPoint from = null;
			return Encoding.UTF8.GetString(client.Receive(ref from));
		}
		catch (SocketException)
		{
			return "KO";
		}
	}

	[Fact]
	public void ServerRegistersAndListsPlayers()
	{
		string result = RunServer(client =>
		{
			// Registering uid 41 answers "41!"; 41's frame then comes back as its record, sent
			// fields 1 to 8 plus 10 and 11 (fields 9 and 12, here 8 and 11, are dropped).
			Assert.Equal("41!", Ask(client, "0;41;1;2;3;4;5;6;7;8;9;10;11"));
			Assert.Equal("41;1;2;3;4;0;6;7;9;10#*", Ask(client, "1;41;1;2;3;4;0;6;7;8;9;10;11"));
			// PING answered "0" before any player; here it gives "1" with one registered, and an
			// unknown text gets "R".
			Assert.Equal("1", Ask(client, "PING"));
			Assert.Equal("R", Ask(client, "hello"));
			Thread.Sleep(1500);
			return string.Empty;
		});
		// The log is expected to start with START and, after the 1.5 s wait, hold a PPS: line.
		Assert.StartsWith("|START", result);
		Assert.Contains("PPS:", result);
	}

	[Fact]
	public void ServerRewritesTheShotPlayerAndDropsTheSilentOne()
	{
		RunServer(client =>
		{
			Ask(client, "0;41;1;2;3;4;5;6;7;8;9;10;11");
			Ask(client, "0;52;21;22;23;24;25;26;27;28;29;30;31");
			// 52's frame names 41 in field 6: 41's record then takes 24 and 41 in its sixth and
			// seventh places and 90 and 99 in its last two, as 52's does, while 52's record keeps
			// 27 from registration where the frame sent 80.
			Assert.Equal("41;1;2;3;4;24;41;7;90;99#52;21;22;23;24;41;70;27;90;99#*", Ask(client, "1;52;21;22;23;24;41;70;80;81;90;99;0"));
			// After 10.5 s with no packet from 41, only 52 is listed, with the 0 from its newest
			// frame in the sixth place.
			Thread.Sleep(10500);
			Assert.Equal("52;21;22;23;24;0;70;27;90;99#*", Ask(client, "1;52;21;22;23;24;0;70;80;81;90;99;0"));
			return string.Empty;
		});
	}
}

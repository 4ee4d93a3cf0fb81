/*
 * Runs the player's client against a Responder whose answers come from Reply, built from fields
 * that each test changes mid-run to spawn, move, hit and kill things. Keys and mouse buttons are
 * pressed through Input.held, and Play.Frames and Play.Until advance the game until a condition
 * holds. The tests check both sides: the packets the client sent, read by '*' section and ';'
 * field, and the scene's objects, HUD and statics. Each test ends by asserting that Play.Quit
 * succeeds.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PlayerControlerTests
{
	// What the test's server answers: the handshake "!;5;9", then "players*drones*missiles*", with
	// the player's own record when ownLife is set and the launched missiles echoed.
	string players = string.Empty, drones = string.Empty, missiles = string.Empty;
	/// <summary>
	/// Null leaves the player's own record out of the reply; a value adds it at the origin with
	/// that life.
	/// </summary>
	int? ownLife;
	/// <summary>
	/// While set, every packet is answered "KO", which the client is expected to show as a ping of
	/// 9999.
	/// </summary>
	bool ko;

	/// <summary>
	/// Packets starting "0;" register and get the handshake; any other packet has its fourth '*'
	/// section, the missile launches, appended to missiles, so each launch is echoed in every later
	/// reply. Example: a packet whose fourth section is "m#" makes every reply after it carry "m#"
	/// in its third section.
	/// </summary>
	string Reply(string packet)
	{
		if (ko) return "KO";
		if (packet.StartsWith("0;")) return "!;5;9";
		string[] sections = packet.Split('*');
		// missiles is appended under a lock on this object.
		lock (this) missiles += sections[3];
		string own = ownLife.HasValue ? Play.Mech(int.Parse(packet.Split(';')[1]), Vector3.zero, 0, ownLife.Value) : string.Empty;
		return players + own + "*" + drones + "*" + missiles + "*";
	}

	static T[] All<T>() where T : Object { return Object.FindObjectsOfType<T>(); }

	/// <summary>
	/// The tests read section 1 as hits (UID;damage#) and section 3 as missile launches; a match
	/// needs the whole section to equal text.
	/// </summary>
	static bool Sent(Responder server, int section, string text)
	{
		return server.Packets.Any(p => p.Split('*')[section] == text);
	}

	// The missile records sent, each with the packets that carried it.
	static IGrouping<string, string>[] Launches(Responder server)
	{
		// Identical records are grouped, so one launch sent in five packets gives one group of
		// five.
		return server.Packets.SelectMany(p => p.Split('*')[3].Split('#')).Where(m => m.Length > 0).GroupBy(m => m).ToArray();
	}

	// The player at a known place, facing the local bot (240, 6, 300).
	static PlayerControler Placed(Responder server)
	{
		// The bot minus the player is (0, 6, 40): straight ahead along z, so anything placed at x
		// 240 between z 260 and 300 is in the line of fire.
		PlayerControler player = Play.Game(server);
		Play.Frames(1);
		player.transform.position = new Vector3(240, 0, 260);
		return player;
	}

	[Fact]
	public void HandshakeSetsNumberAndChecksumAndKOSetsPing()
	{
		using (Responder server = new Responder(Reply))
		{
			Play.Game(server);
			// The handshake's 5 becomes the first field of every frame and its 9 enters the
			// checksum, as the bot test does with 7 and 3.
			Assert.True(Play.Until(() => server.Last[0] == "5"));
			Assert.StartsWith("0;", server.Packets[0]);
			string[] f = server.Last;
			int sum = 9 + int.Parse(f[1]) + int.Parse(f[2]) + int.Parse(f[4]);
			// Example: uid 10 and fields 240000 and 260000 give sum 500019, and 0 + 3·1 + 3 = 6.
			Assert.Equal((sum % 13 + 3 * (sum % 2) + sum % 4).ToString(), f[13]);
			Assert.True(PlayerControler.ping < 9999);
			ko = true;
			Assert.True(Play.Until(() => PlayerControler.ping == 9999));
			ko = false;
			Assert.True(Play.Quit());
		}
	}

	[Fact]
	public void RemoteRecordsSpawnMoveAndDropMechsAndDrones()
	{
		using (Responder server = new Responder(Reply))
		{
			Play.Game(server);
			players = Play.Mech(77, new Vector3(100, 0, 100));
			// Play.Mech builds the record for UID 77; the client is expected to name it pilot77 on
			// team 2.
			Assert.True(Play.Until(() => All<OtherPlayer>().Length == 1));
			OtherPlayer other = All<OtherPlayer>()[0];
			Assert.Equal(77, other.UID);
			Assert.Equal("pilot77", other.playerName);
			Assert.Equal(2, other.team);
			players = Play.Mech(77, new Vector3(104, 0, 100));
			Assert.True(Play.Until(() => other.transform.position.x > 103.9f));
			players = string.Empty;
			// The mech must outlive 0.6 s without records, then be removed.
			Play.Until(() => false, 0.6);
			Assert.True(other != null);
			Assert.True(Play.Until(() => other == null));

			// The drone spawns with 100 in its eighth field, and the same record with 0 there
			// removes it.
			drones = "6;240000;12000;260000;0;90000;0;100;0#";
			Assert.True(Play.Until(() => All<DroneOnServer>().Length == 1));
			Assert.Equal(6, All<DroneOnServer>()[0].UID);
			drones = "6;240000;12000;260000;0;90000;0;0;0#";
			Assert.True(Play.Until(() => All<DroneOnServer>().Length == 0));
			Assert.True(Play.Quit());
		}
	}

	[Fact]
	public void WalkingAndRunningAreSentAndMoveTheMech()
	{
		using (Responder server = new Responder(Reply))
		{
			PlayerControler player = Play.Game(server);
			// Field 8 is the movement: 0 standing, 1 walking with W, 2 running with W and
			// LeftShift; another test expects 9 on death.
			Assert.True(Play.Until(() => server.Last[0] == "5" && server.Last[8] == "0"));
			float z = player.transform.position.z;
			Input.held.Add(KeyCode.W);
			Play.Until(() => false, 1);
			Assert.Equal("1", server.Last[8]);
			// One second of walking must move the mech between 2.5 and 3.8 along z.
			Assert.InRange(player.transform.position.z - z, 2.5f, 3.8f);
			Input.held.Add(KeyCode.LeftShift);
			Assert.True(Play.Until(() => server.Last[8] == "2"));
			Assert.True(Play.Quit());
		}
	}

	[Fact]
	public void GunsFireTracersAndHitTheLocalBot()
	{
		using (Responder server = new Responder(Reply))
		{
			PlayerControler player = Placed(server);
			BotControler bot = GameObject.Find("prefabBot").GetComponent<BotControler>();
			Input.held.Add(KeyCode.Mouse0);
			Assert.True(Play.Until(() => bot.life < 100));
			// One burst takes the bot from 100 to 90 and leaves two tracers, with every muzzle
			// ParticleSystem in the cockpit playing.
			Assert.Equal(90, bot.life);
			Assert.Equal(2, All<Tracer>().Length);
			Assert.All(player.cockpit.GetComponentsInChildren<ParticleSystem>(), muzzle => Assert.True(muzzle.isPlaying));
			Assert.True(Play.Quit());
		}
	}

	[Fact]
	public void GunHitsOnMechsAndDronesAreSentByUID()
	{
		using (Responder server = new Responder(Reply))
		{
			Placed(server);
			// The mech at z 275 stands between the player and the bot, so it takes the shots, sent
			// as two hits of 1 on UID 77.
			players = Play.Mech(77, new Vector3(240, 0, 275));
			Assert.True(Play.Until(() => All<OtherPlayer>().Length == 1));
			Input.held.Add(KeyCode.Mouse0);
			Assert.True(Play.Until(() => Sent(server, 1, "77;1#77;1#")));
			// Firing stops before the mech leaves so the next hits can only go to the drone.
			Input.held.Clear();
			players = string.Empty;
			Assert.True(Play.Until(() => All<OtherPlayer>().Length == 0));
			drones = "6;240000;3800;270000;0;0;0;100;0#";
			Assert.True(Play.Until(() => All<DroneOnServer>().Length == 1));
			Input.held.Add(KeyCode.Mouse0);
			Assert.True(Play.Until(() => Sent(server, 1, "6;1#6;1#")));
			// The bot stays at 100 because the mech and the drone took every shot.
			Assert.Equal(100, GameObject.Find("prefabBot").GetComponent<BotControler>().life);
			Assert.True(Play.Quit());
		}
	}

	[Fact]
	public void MissilesAlternateSidesRideFivePacketsAndHitFor40()
	{
		using (Responder server = new Responder(Reply))
		{
			Placed(server);
			players = Play.Mech(77, new Vector3(240, 0, 280));
			Assert.True(Play.Until(() => All<OtherPlayer>().Length == 1));
			Input.held.Add(KeyCode.Mouse1);
			Assert.True(Play.Until(() => Launches(server).Length == 1));
			// 0.45 s after the first launch there is still only one, so launches are spaced
			// further apart.
			Play.Until(() => false, 0.45);
			Assert.Single(Launches(server));
			Assert.True(Play.Until(() => Launches(server).Length == 3));
			Input.held.Clear();
			Assert.True(Play.Until(() => server.Packets.Count(p => p.Split('*')[1] == "77;40#") == 3));
			var launches = Launches(server);
			// The second field alternates 241000, 239000, 241000: one side, the other, then the
			// first again; each launch rides five packets, and three packets carry a 40 hit on UID
			// 77.
			Assert.Equal(new[] { "241000", "239000", "241000" }, launches.Select(l => l.Key.Split(';')[1]));
			Assert.All(launches, l => Assert.Equal(5, l.Count()));
			Assert.True(Play.Quit());
		}
	}

	[Fact]
	public void HudBootsThenShowsSystemOK()
	{
		using (Responder server = new Responder(p => null))
		{
			PlayerControler player = Play.Game(server);
			Play.Frames(60);
			// After 60 frames the message is only dots; after 460 frames it reads System OK and
			// the resolution.
			Assert.Matches("^\\.+$", player.txtMessage.text);
			Play.Frames(400);
			Assert.StartsWith("System OK\n1024x768\n", player.txtMessage.text);
			Assert.True(Play.Quit());
		}
	}

	[Fact]
	public void HudColoursAndWindowsFollowLife()
	{
		Color orange = new Color(1, 0.5f, 0);
		(int life, Color colour, int glass)[] steps = { (250, Color.green, 0), (160, Color.green, 1), (120, Color.green, 2), (75, Color.green, 3),
			(74, Color.yellow, 3), (50, Color.yellow, 4), (49, orange, 4), (20, orange, 4), (19, Color.red, 4) };
		using (Responder server = new Responder(p => null))
		{
			PlayerControler player = Play.Game(server);
			Play.Frames(420);
			foreach (var step in steps)
			{
				// All four parts get the same life, so every image must show the same colour; 90
				// frames let the HUD catch up.
				player.life = player.life_legs = player.life_weaponR = player.life_weaponL = step.life;
				Play.Frames(90);
				Assert.All(new[] { player.imgChest, player.imgLegs, player.imgWeaponR, player.imgWeaponL }, image => Assert.Equal(step.colour, image.color));
				Assert.Same(player.glass[step.glass], player.windows.material);
				Assert.Equal(step.glass == 4, player.redLight.activeSelf);
				Assert.Equal(step.glass == 4, player.criticalDamage.activeSelf);
			}
			Assert.True(Play.Quit());
		}
	}

	[Fact]
	public void DeathFadesToBlackUntilRevivedAndEscapeGoesToTheMenu()
	{
		using (Responder server = new Responder(Reply))
		{
			PlayerControler player = Play.Game(server);
			Assert.True(Play.Until(() => !player.imgFade.activeSelf));
			ownLife = -1;
			// Life -1 must send movement 9 and fade to fully black; life 100 must put the mech
			// back at (250, 8, 270), compared within the 1e-5 tolerance of ==, and hide the fade.
			Assert.True(Play.Until(() => server.Last[8] == "9" && player.fade.color.a >= 1));
			ownLife = 100;
			Assert.True(Play.Until(() => player.transform.position == new Vector3(250, 8, 270) && !player.imgFade.activeSelf));
			// A second death is sent as movement 9 again.
			Assert.True(Play.Until(() => server.Last[8] == "0"));
			ownLife = -1;
			Assert.True(Play.Until(() => server.Last[8] == "9"));
			ownLife = 100;
			// Quit is expected to reset the requested music from 3 to 0.
			MusicControler.askMusic = 3;
			Assert.True(Play.Quit());
			Assert.Equal(0, MusicControler.askMusic);
		}
	}
}

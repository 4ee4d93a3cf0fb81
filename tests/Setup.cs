using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Compressor;
using UnityEngine;
using Xunit;

// The engine stand-in is one static scene, and several tests bind UDP 9300: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A UDP peer of the test's own on this machine, playing the server: it answers each datagram with
/// what the handler returns for it (nothing for null), decoding the clients' packets first.
/// </summary>
class Responder : IDisposable
{
	public static readonly CompressorTree tree = Tree();
	readonly Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
	readonly List<string> received = new List<string>();
	public readonly int port;
	bool closed;

	static CompressorTree Tree()
	{
		CompressorTree tree = new CompressorTree();
		tree.Build(GameServer.compressorText);
		return tree;
	}

	public Responder(Func<string, string> handler, string ip = "127.0.0.1", int port = 0, bool decode = true)
	{
		socket.Bind(new IPEndPoint(IPAddress.Parse(ip), port));
		this.port = ((IPEndPoint)socket.LocalEndPoint).Port;
		new Thread(() =>
		{
			byte[] data = new byte[65536];
			while (!closed)
			{
				try
				{
					EndPoint from = new IPEndPoint(IPAddress.Any, 0);
					int n = socket.ReceiveFrom(data, ref from);
					string packet = decode ? tree.DecodeFromBytes(data, n) : Encoding.UTF8.GetString(data, 0, n);
					lock (received) received.Add(packet);
					string answer = handler(packet);
					if (answer != null) socket.SendTo(Encoding.UTF8.GetBytes(answer), from);
				}
				catch (Exception) { }
			}
		}) { IsBackground = true }.Start();
	}

	public string[] Packets { get { lock (received) return received.ToArray(); } }
	// The ';' fields of the last packet's first section.
	public string[] Last { get { string[] p = Packets; return p.Length == 0 ? new string[15] : p[^1].Split('*')[0].Split(';'); } }

	public void Dispose()
	{
		closed = true;
		socket.Close();
	}
}

static class Play
{
	// Runs n frames at 60 a second, unpaced.
	public static void Frames(int n) { Engine.Run(60, false, () => n-- <= 0); }

	// Runs the loop until the condition holds, for some seconds of real time at most.
	public static bool Until(Func<bool> condition, double seconds = 5, bool paced = true)
	{
		Stopwatch clock = Stopwatch.StartNew();
		Engine.Run(60, paced, () => condition() || clock.Elapsed.TotalSeconds > seconds);
		return condition();
	}

	// The example's game scene, with the menu pointing at the responder.
	public static PlayerControler Game(Responder server)
	{
		Engine.Clear();
		MenuControler.serverIP = "127.0.0.1";
		MenuControler.serverPort = server.port;
		return Scenes.Game();
	}

	// Escape, once the fade-in from black is over: the game fades to black and loads the menu, which
	// ends its network thread.
	public static bool Quit()
	{
		Until(() => GameObject.Find("imgFade") == null, 5, false);
		bool loaded = false;
		Engine.sceneLoaded = scene => loaded = scene == "Empty";
		Input.held.Clear();
		Input.held.Add(KeyCode.Escape);
		Until(() => loaded, 10, false);
		Engine.sceneLoaded = null;
		return loaded;
	}

	// "UID;x;y;z;legsYaw;cockpitPitch;cockpitYaw;movement;speed;life;ping;attack;name;team;robot#"
	public static string Mech(int uid, Vector3 at, int movement = 0, int life = 100)
	{
		return uid + ";" + (int)(at.x * 1000) + ";" + (int)(at.y * 1000) + ";" + (int)(at.z * 1000) + ";0;0;0;" + movement + ";0;" + life + ";1;0;pilot" + uid + ";2;1#";
	}
}

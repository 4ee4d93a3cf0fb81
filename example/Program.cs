using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using System.Threading;
using UnityEngine;

/// <summary>
/// Does the engine's part of starting the scripts: builds a scene (see Scenes) and runs the
/// engine stand-in's loop, paced to real time at 60 frames a second.
/// </summary>
static class Program
{
	static int Main(string[] args)
	{
		string mode = args.Length > 0 ? args[0] : string.Empty;
		if (mode == "server" || (mode == "bots" && args.Length > 1))
		{
			if (mode == "server") Scenes.Server();
			else Scenes.Bots(int.Parse(args[1]));
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; Application.Quit(); };
			new Thread(() => { while (Console.ReadLine() != null) { } Application.Quit(); }) { IsBackground = true }.Start();
			Engine.Run(60, true);
		}
		else if (mode == "game" && args.Length > 1)
		{
			Game(args);
		}
		else
		{
			Console.WriteLine("usage: example server | bots N | game ADDRESS:PORT [--regions A,B,C,D,E]");
			return 1;
		}
		// Server's thread stays blocked in its receive: the process is ended.
		Environment.Exit(0);
		return 0;
	}

	static void Game(string[] args)
	{
		// what the menu sets
		string[] address = args[1].Split(':');
		MenuControler.serverIP = address[0];
		MenuControler.serverPort = int.Parse(address[1]);
		int regions = Array.IndexOf(args, "--regions");
		if (regions > 0)
		{
			Scenes.Regions(args[regions + 1].Split(','));
			Engine.Run(60, true, () => Time.time >= 2);
			Engine.Clear();
			Console.WriteLine("serverIP " + MenuControler.serverIP);
		}

		PlayerControler player = Scenes.Game();
		Engine.sceneLoaded = scene => { Console.WriteLine("LoadScene " + scene); Application.Quit(); };
		BlockingCollection<string> lines = new BlockingCollection<string>();
		new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null) lines.Add(line);
			lines.CompleteAdding();
		}) { IsBackground = true }.Start();

		float holdUntil = 0, nextReport = 1;
		Engine.Run(60, true, () =>
		{
			if (Time.time >= holdUntil)
			{
				Input.held.Clear();
				Input.axes.Clear();
				string line;
				if (lines.TryTake(out line)) holdUntil = Time.time + Hold(line);
				else if (lines.IsCompleted) return true;
			}
			if (Time.time >= nextReport)
			{
				nextReport += 1;
				Console.WriteLine(Report(player));
			}
			return false;
		});
	}

	// "seconds what-is-held...": KeyCode names (Mouse0 and Mouse1 are the buttons) and "x,y", the
	// mouse movement per frame.
	static float Hold(string line)
	{
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return 0;
		foreach (string word in words[1..])
		{
			string[] mouse = word.Split(',');
			KeyCode key;
			if (mouse.Length == 2)
			{
				Input.axes["Mouse X"] = float.Parse(mouse[0], CultureInfo.InvariantCulture);
				Input.axes["Mouse Y"] = float.Parse(mouse[1], CultureInfo.InvariantCulture);
			}
			else if (Enum.TryParse(word, out key)) Input.held.Add(key);
			else Console.WriteLine("unknown input " + word);
		}
		return float.Parse(words[0], CultureInfo.InvariantCulture);
	}

	static string Report(PlayerControler player)
	{
		StringBuilder line = new StringBuilder();
		line.AppendFormat(CultureInfo.InvariantCulture, "t={0:F1} player {1} life {2} | {3}", Time.time, player.transform.position, player.life, player.txtMessage.text.Replace('\n', ' '));
		foreach (OtherPlayer other in UnityEngine.Object.FindObjectsOfType<OtherPlayer>())
			line.Append(" | " + other.name + " " + other.transform.position + " life " + other.life);
		foreach (DroneOnServer drone in UnityEngine.Object.FindObjectsOfType<DroneOnServer>())
			line.Append(" | " + drone.name + " " + drone.transform.position + " life " + drone.life);
		return line.ToString();
	}
}

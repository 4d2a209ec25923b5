// The host program: it plays the Unity player's part. It registers a builder per scene, starts at the first
// scene (or the one named), runs frames, feeds input from a script file or standard input, and prints what the
// game logs and what is on screen.
//   Host [SCENE] [--script FILE] [--platform NAME] [--realtime]
// Settings from the environment: GAME_WEB_HOST and GAME_PREFS_DIR (read by the engine stand-in), GAME_MASTER_SERVER_PORT
// (the master server's port; its address comes from the web stand-in) and GAME_PORT (the port of this machine that
// stands for the game's fixed port 25001).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Program
{
	static bool realtime;

	static Program()
	{
		int port;
		if (int.TryParse(Environment.GetEnvironmentVariable("GAME_MASTER_SERVER_PORT"), out port)) MasterServer.port = port;
		if (int.TryParse(Environment.GetEnvironmentVariable("GAME_PORT"), out port)) Network.gamePortHere = port;
	}

	public static int Main(string[] args)
	{
		string scene = Scenes.First, script = null;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--script") script = args[++i];
			else if (args[i] == "--platform") Application.platform = ParsePlatform(args[++i]);
			else if (args[i] == "--realtime") realtime = true;
			else scene = args[i];
		}
		Scenes.Register();
		Engine.LoadScene(scene, false);
		TextReader input = script != null ? new StreamReader(script) : Console.In;
		Run(input);
		return 0;
	}

	static RuntimePlatform ParsePlatform(string name)
	{
		RuntimePlatform p = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), name, true);
		if (p == RuntimePlatform.OSXEditor || p == RuntimePlatform.WindowsEditor)
			throw new ArgumentException("The platform is a player platform, never an editor: " + name);
		return p;
	}

	/// <summary>Runs the commands until the input ends, "quit", or the game quits.</summary>
	public static void Run(TextReader input)
	{
		Frames(1);
		string line;
		while (!Engine.QuitRequested && (line = NextLine(input)) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) continue;
			Console.WriteLine("> " + line);
			if (!Command(line)) break;
		}
		if (!Engine.QuitRequested) Application.Quit();
		Engine.Broadcast("OnApplicationQuit");
	}

	/// <summary>The next command. When they come from standard input, in real time or while a network session is up,
	/// the frames go on until one comes, as a device's do while its player does nothing.</summary>
	static string NextLine(TextReader input)
	{
		if (input != Console.In) return input.ReadLine();
		System.Threading.Tasks.Task<string> next = System.Threading.Tasks.Task.Run(() => input.ReadLine());
		while (!next.Wait(0) && (realtime || Network.active) && !Engine.QuitRequested)
		{
			DateTime start = DateTime.UtcNow;
			Frames(1);
			int ms = (int)(Time.Step * 1000 - (DateTime.UtcNow - start).TotalMilliseconds);
			if (ms > 0) Thread.Sleep(ms);
		}
		return next.IsCompleted || !Engine.QuitRequested ? next.Result : null;
	}

	static bool Command(string line)
	{
		string[] w = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
		string arg = w.Length > 1 ? w[1] : "";
		switch (w[0])
		{
			case "tap": Tap(arg); break;
			case "touch":
				{
					float[] p = arg.Split(' ').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
					Press(new Vector2(p[0], p[1]));
					break;
				}
			case "swipe":
				{
					float[] p = arg.Split(' ').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
					Swipe(new Vector2(p[0], p[1]), new Vector2(p[2], p[3]));
					break;
				}
			case "key": Input.PressKey(Key(arg)); Frames(1); Input.ReleaseKey(Key(arg)); Frames(1); break;
			case "keys":
				{
					// Several keys pressed together for one frame, e.g. "keys LeftControl+E".
					KeyCode[] ks = arg.Split('+').Select(Key).ToArray();
					foreach (KeyCode k in ks) Input.PressKey(k);
					Frames(1);
					foreach (KeyCode k in ks) Input.ReleaseKey(k);
					Frames(1);
					break;
				}
			case "hold":
				{
					string[] p = arg.Split(' ');
					KeyCode k = Key(p[0]);
					Input.PressKey(k);
					Wait(float.Parse(p[1], CultureInfo.InvariantCulture));
					Input.ReleaseKey(k);
					Frames(1);
					break;
				}
			case "type": Type(arg); break;
			case "wait": Wait(float.Parse(arg, CultureInfo.InvariantCulture)); break;
			case "show": Show(); break;
			case "rabbits": Rabbits(); break;
			// The app sent to the background (a phone's home key, the offer wall) and brought back.
			case "pause": Engine.Broadcast("OnApplicationPause", true); Frames(1); break;
			case "resume": Engine.Broadcast("OnApplicationPause", false); Frames(1); break;
			case "quit": return false;
			default: Console.WriteLine("Unknown command: " + w[0]); break;
		}
		return true;
	}

	static KeyCode Key(string name) { return (KeyCode)Enum.Parse(typeof(KeyCode), name, true); }

	public static void Frames(int n)
	{
		for (int i = 0; i < n && !Engine.QuitRequested; i++)
		{
			DateTime start = DateTime.UtcNow;
			Engine.Frame();
			// Background requests, and peers on the network, get real time, as they would while a device draws frames.
			if (realtime || WWW.inFlight > 0 || Network.isClient || Network.connections.Length > 0)
			{
				int ms = (int)(Time.Step * 1000 - (DateTime.UtcNow - start).TotalMilliseconds);
				if (ms > 0) Thread.Sleep(ms);
			}
		}
	}

	public static void Wait(float seconds) { Frames(Math.Max(1, (int)Math.Round(seconds / Time.Step))); }

	static bool Touchscreen
	{
		get { return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer; }
	}

	/// <summary>A press and release at a screen point: a touch on phones, the left mouse button elsewhere.</summary>
	public static void Press(Vector2 p)
	{
		Input.Press(p, Touchscreen);
		Frames(1);
		Input.Release();
		Frames(2);
	}

	static void Swipe(Vector2 from, Vector2 to)
	{
		const int steps = 10;
		for (int i = 0; i <= steps; i++)
		{
			Input.Press(from + (to - from) * ((float)i / steps), Touchscreen);
			Frames(1);
		}
		Input.Release();
		Frames(2);
	}

	static UITextField focused;

	/// <summary>Taps the named active object at its place on screen (the one on screen when several have the name);
	/// the game's own hit test decides.</summary>
	public static void Tap(string name)
	{
		GameObject go = Screens.Find(name);
		if (!go)
		{
			Console.WriteLine("No active object named " + name);
			return;
		}
		// A text field takes the focus; no script tests a press on it, and one would fall through to what is behind.
		if (go.GetComponent<UITextField>())
		{
			focused = go.GetComponent<UITextField>();
			return;
		}
		Vector2? p = Screens.PointOf(go);
		if (p == null)
		{
			Console.WriteLine(name + " has no place on screen");
			return;
		}
		// A finger cannot touch outside the screen, though a button's own hit test would take the point.
		if (p.Value.x < 0 || p.Value.x > Screen.width || p.Value.y < 0 || p.Value.y > Screen.height)
		{
			Console.WriteLine(name + " is not on screen");
			return;
		}
		Press(p.Value);
	}

	/// <summary>Types into the focused text field (the UI manager's focus, or the last field tapped).</summary>
	static void Type(string text)
	{
		UITextField field = null;
		foreach (GameObject go in Engine.SceneObjects())
		{
			UIManager ui = go.GetComponent<UIManager>();
			if (ui && ui.FocusObject) field = ui.FocusObject;
		}
		field = field ?? (focused ? focused : null);
		if (field == null)
		{
			Console.WriteLine("No text field has the focus");
			return;
		}
		field.Text = text;
		Frames(2);
	}

	/// <summary>Prints where each player's rabbit is in the game and the carrots it carries (what show has no text for).</summary>
	static void Rabbits()
	{
		GameObject go = GameObject.Find("Game");
		ActualGame game = go ? go.GetComponent<ActualGame>() : null;
		if (!game) return;
		foreach (Player p in game.playerList)
			Console.WriteLine("  " + p.GetName() + (p.rabbit ? string.Format(CultureInfo.InvariantCulture, ": rabbit at {0:0.00} {1:0.00}", p.rabbit.pos.x, p.rabbit.pos.y) : ": no rabbit") +
				(p.carrotIdList.Count > 0 ? ", carrying " + p.carrotIdList.Count : ""));
	}

	/// <summary>Prints the active objects that hold text or a sprite state.</summary>
	public static void Show()
	{
		foreach (string line in Screens.Describe()) Console.WriteLine("  " + line);
	}
}

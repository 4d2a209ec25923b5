using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

/// <summary>Runs the host program in this process, as a player would: a scene, then commands; returns what it printed.</summary>
static class HostHarness
{
	static string webRoot;
	static Process web;

	/// <summary>A copy of stubs/www served on this machine for the run's web requests; tests may change it.</summary>
	public static string WebRoot
	{
		get
		{
			if (webRoot != null) return webRoot;
			webRoot = TempFolder("game-www-");
			string src = Path.Combine(RepoRoot, "stubs", "www");
			foreach (string f in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
			{
				string to = Path.Combine(webRoot, Path.GetRelativePath(src, f));
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				File.Copy(f, to);
			}
			int port = FreePort();
			web = Process.Start(new ProcessStartInfo("python3", "-m http.server " + port + " --bind 127.0.0.1 --directory " + webRoot)
				{ RedirectStandardError = true, RedirectStandardOutput = true });
			AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { web.Kill(); } catch { } };
			Environment.SetEnvironmentVariable("GAME_WEB_HOST", "http://127.0.0.1:" + port);
			for (int i = 0; i < 100; i++)
			{
				try { new TcpClient("127.0.0.1", port).Close(); break; }
				catch (SocketException) { System.Threading.Thread.Sleep(50); }
			}
			return webRoot;
		}
	}

	public static int FreePort()
	{
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	/// <summary>A new folder's path under the temporary folder, removed when the tests end.</summary>
	public static string TempFolder(string prefix)
	{
		string dir = Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N"));
		AppDomain.CurrentDomain.ProcessExit += (s, e) => { if (Directory.Exists(dir)) Directory.Delete(dir, true); };
		return dir;
	}

	public static string RepoRoot
	{
		get
		{
			string d = AppContext.BaseDirectory;
			while (!File.Exists(Path.Combine(d, "src", "Game.csproj"))) d = Path.GetDirectoryName(d);
			return d;
		}
	}

	/// <summary>Forgets the device's preferences (a fresh install) and makes it a device of that platform.</summary>
	public static void FreshDevice(RuntimePlatform platform = RuntimePlatform.Android)
	{
		Application.platform = platform;
		string dir = Environment.GetEnvironmentVariable("GAME_PREFS_DIR");
		if (Directory.Exists(dir)) Directory.Delete(dir, true);
		PlayerPrefs.Reload();
		MyTapjoy.isUpgraded = false;
	}

	/// <summary>Starts the program at a scene and runs the commands (one per line); returns its output.</summary>
	public static string Run(string scene, string commands, RuntimePlatform platform = RuntimePlatform.Android)
	{
		StringWriter output = new StringWriter();
		Run(scene, new StringReader(commands), platform, output);
		return output.ToString();
	}

	/// <summary>Starts the program at a scene and runs the commands, printing to the output.</summary>
	public static void Run(string scene, TextReader commands, RuntimePlatform platform, TextWriter output)
	{
		_ = WebRoot;
		Engine.Reset();
		PlayerPrefs.Reload();
		Application.platform = platform;
		Printing(output, () =>
		{
			Scenes.Register();
			Engine.LoadScene(scene, false);
			Program.Run(commands);
		});
	}

	/// <summary>Goes on with the same run; returns what it printed.</summary>
	public static string Then(string commands)
	{
		Engine.QuitRequested = false;
		StringWriter output = new StringWriter();
		Printing(output, () => Program.Run(new StringReader(commands)));
		return output.ToString();
	}

	static void Printing(TextWriter output, Action run)
	{
		TextWriter old = Console.Out;
		Console.SetOut(output);
		try { run(); }
		finally { Console.SetOut(old); }
	}
}

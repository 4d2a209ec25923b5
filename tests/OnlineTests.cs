// The online jobs (shared/game-map.md J13's registration, J23-J26, and the match between two peers). Network is
// static, so one peer runs in this process, on commands that a script yields between its looks at the game and at the
// other programs; the other peer is the built host program, driven through its standard input, and the master server
// runs as its program too. Ports are free ones; every process a test starts is killed at its end.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;
using Phase = ActualGame.GamePhase;

/// <summary>
/// xUnit makes a new instance of this class for each test and disposes it when the test ends, so
/// the programs a test starts and the sockets it opens last only for that test.
/// </summary>
public class OnlineTests : IDisposable
{
	/// <summary>The game's fixed port and the master server's take free ports for the whole run of the tests.</summary>
	[ModuleInitializer]
	internal static void FreePorts()
	{
		// A module initializer runs once, before any test. The game port chosen here is kept for
		// the whole run. MasterServer.port is chosen again by MasterServerProgram and by the
		// join-button test. FreePort only reports a port that was free when it looked, since its
		// listener is stopped before the port is used.
		Network.gamePortHere = HostHarness.FreePort();
		MasterServer.port = HostHarness.FreePort();
	}

	/// <summary>
	/// Each program started through Start, in start order; Dispose kills every one of them.
	/// </summary>
	readonly List<Started> started = new List<Started>();

	public void Dispose()
	{
		// The sockets are closed first, which ends the listings made by Listed. The started
		// programs are killed after them.
		foreach (TcpClient c in opened) c.Dispose();
		foreach (Started s in started) s.Dispose();
	}

	/// <summary>A program this test started: its standard input takes commands, its output is kept.</summary>
	sealed class Started : IDisposable
	{
		readonly Process process;
		readonly StringBuilder output = new StringBuilder();

		public Started(string dll, string args, IDictionary<string, string> env)
		{
			// DOTNET_HOST_PATH names the dotnet host when it is set; otherwise "dotnet" is looked
			// up on the path. The dll path is quoted so that a path with spaces stays one
			// argument.
			ProcessStartInfo info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet", "\"" + dll + "\" " + args)
				{ RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
			// These entries add to or replace the variables the child would inherit from this
			// process.
			foreach (var e in env) info.Environment[e.Key] = e.Value;
			process = new Process { StartInfo = info };
			// Standard output and standard error go into one buffer, one '\n'-ended line per
			// event. The lock is needed because these events arrive on other threads while the
			// test thread reads Output. A null Data marks the end of a stream and adds nothing.
			DataReceivedEventHandler keep = (s, e) => { if (e.Data != null) lock (output) output.Append(e.Data).Append('\n'); };
			process.OutputDataReceived += keep;
			process.ErrorDataReceived += keep;
			process.Start();
			// The asynchronous reads can only begin after Start; from then on the handler above
			// fills the buffer.
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
		}

		/// <summary>
		/// Returns a snapshot under the same lock. The buffer only grows, so a length taken earlier
		/// stays a valid start index for Substring on a later snapshot, which Ask relies on.
		/// </summary>
		public string Output { get { lock (output) return output.ToString(); } }

		public void Send(string commands)
		{
			// Each call ends with a newline so the last command is a whole line. Flush makes the
			// child see the commands now, not only when the writer's buffer fills.
			process.StandardInput.Write(commands + "\n");
			process.StandardInput.Flush();
		}

		/// <summary>
		/// Makes Dispose run once. A test may dispose a program itself, as the lost-host test does,
		/// and the test's own Dispose reaches the same object again.
		/// </summary>
		bool ended;
		/// <summary>A folder of its own, removed with it.</summary>
		public string folder;

		public void Dispose()
		{
			if (ended) return;
			ended = true;
			// Kill(true) ends the whole process tree. An InvalidOperationException from Kill is
			// ignored, so the rest of the cleanup still runs.
			try { process.Kill(true); } catch (InvalidOperationException) { }
			// Waits at most five seconds for the exit, so the folder below is normally no longer
			// in use when it is deleted.
			process.WaitForExit(5000);
			process.Dispose();
			// Only peers get a folder. TempFolder's exit handler checks that the folder exists, so
			// deleting it here first does no harm.
			if (folder != null) Directory.Delete(folder, true);
		}
	}

	static string Built(string project)
	{
		// Maps this test build's output folder onto the same relative place under another project.
		// Example: a base directory of <root>/tests/bin/Debug/<framework> gives the relative path
		// bin/Debug/<framework>, so the result is <root>/stubs/MasterServer/bin/Debug/<framework>.
		string tests = Path.Combine(HostHarness.RepoRoot, "tests");
		return Path.Combine(HostHarness.RepoRoot, project, Path.GetRelativePath(tests, AppContext.BaseDirectory));
	}

	/// <summary>The master server on a free port, which this process's peer and the programs started after it use.</summary>
	Started MasterServerProgram()
	{
		// The port is set before the program starts, because the same static value is its
		// argument, is used by this process's MasterServer, and is handed to peers started
		// afterwards. So the master server must be started before Peer.
		MasterServer.port = HostHarness.FreePort();
		Started ms = Start(new Started(Path.Combine(Built("stubs/MasterServer"), "MasterServer.dll"), MasterServer.port.ToString(), new Dictionary<string, string>()));
		// Peers must not ask for lists before the server prints that it is listening.
		Wait(() => ms.Output.Contains("listening"), "the master server to listen", ms);
		return ms;
	}

	/// <summary>The host program as a player named so, on a Linux player in real time, at the start menu.</summary>
	Started Peer(string name, string serverIP = "127.0.0.1")
	{
		// The prefs folder is TempFolder's. It is also removed by Started.Dispose once its folder
		// field is set.
		string prefs = HostHarness.TempFolder("game-peer-");
		Directory.CreateDirectory(prefs);
		// One line per preference: a type letter, the key and the value, separated by tabs. The
		// file name matches the LinuxPlayer platform given on the command line. The gore
		// preference is stored as 0.
		File.WriteAllText(Path.Combine(prefs, "playerprefs-LinuxPlayer.txt"), "s\tUSER_PROFILE_NAME\t" + name + "\ni\tGORE\t0\ns\tSERVER_IP\t" + serverIP + "\n");
		// Reading WebRoot starts the local web server if it is not running yet, and that sets
		// GAME_WEB_HOST, which is copied into the child's environment just below.
		_ = HostHarness.WebRoot;
		// Host.dll is taken from this test build's own output folder. The child starts at the
		// splash screen in real time, so its frames follow the wall clock.
		Started peer = Start(new Started(Path.Combine(AppContext.BaseDirectory, "Host.dll"), "SplashScreen --platform LinuxPlayer --realtime", new Dictionary<string, string>
		{
			["GAME_WEB_HOST"] = Environment.GetEnvironmentVariable("GAME_WEB_HOST"),
			["GAME_PREFS_DIR"] = prefs,
			["GAME_MASTER_SERVER_PORT"] = MasterServer.port.ToString(),
			["GAME_PORT"] = Network.gamePortHere.ToString(),
		}));
		// Set only after the start, so the prefs folder is deleted together with the program.
		peer.folder = prefs;
		return peer;
	}

	Started Start(Started s)
	{
		// Only registered programs are killed by the test's Dispose.
		started.Add(s);
		return s;
	}

	/// <summary>Waits (this process's frames stopped) until the condition holds.</summary>
	static void Wait(Func<bool> done, string what, Started about, double seconds = 20)
	{
		// This blocks the test thread, so no frames of this process's game run. It is used only
		// before Here starts the game here.
		Stopwatch watch = Stopwatch.StartNew();
		while (!done())
		{
			// On timeout the failure message carries everything the watched program printed so
			// far.
			if (watch.Elapsed.TotalSeconds > seconds) Assert.Fail("Timed out waiting for " + what + "\n" + about.Output);
			Thread.Sleep(20);
		}
	}

	// ---- the peer in this process ----

	static StringWriter here;

	/// <summary>What this process's peer printed.</summary>
	static string Printed() { lock (here) return here.ToString(); }

	/// <summary>Runs the host program here, from the splash screen, as a Linux player named so: its commands come
	/// from the script, which may look at the game and the other programs between two of them.</summary>
	static void Here(IEnumerable<string> script, string name = "Alice")
	{
		// A fresh LinuxPlayer device. The name and the gore preference are then set before the
		// splash scene loads.
		HostHarness.FreshDevice(RuntimePlatform.LinuxPlayer);
		PlayerPrefs.SetString("USER_PROFILE_NAME", name);
		PlayerPrefs.SetInt("GORE", 0);
		// Replaced on each run. Printed reads it under a lock, and the writer passed to the run is
		// a synchronized wrapper around it.
		here = new StringWriter();
		// Run asks the Script reader for one command at a time, so the test's iterator code runs
		// on this thread between two commands. An assertion inside the script fails the run from
		// here.
		try { HostHarness.Run("SplashScreen", new Script(script), RuntimePlatform.LinuxPlayer, TextWriter.Synchronized(here)); }
		finally
		{
			// Network and MasterServer are static, so they are disconnected and unregistered even
			// when the script failed, and the next test does not inherit a connection or a
			// listing.
			Network.Disconnect();
			MasterServer.UnregisterHost();
		}
	}

	sealed class Script : TextReader
	{
		readonly IEnumerator<string> commands;
		public Script(IEnumerable<string> script) { commands = script.GetEnumerator(); }
		/// <summary>
		/// Each ReadLine advances the iterator by one step and runs the test code up to its next
		/// yield. Null, once the iterator ends, ends the command input.
		/// </summary>
		public override string ReadLine() { return commands.MoveNext() ? commands.Current : null; }
	}

	/// <summary>Commands that run frames until the condition holds (in real time: the other side is a program).</summary>
	static IEnumerable<string> Until(Func<bool> done, string what, Started about, double seconds = 20)
	{
		Stopwatch watch = Stopwatch.StartNew();
		// The condition is checked before every frame, so nothing is yielded when it already
		// holds.
		while (!done())
		{
			if (watch.Elapsed.TotalSeconds > seconds)
				Assert.Fail("Timed out waiting for " + what + "\n---- here:\n" + Tail(Printed()) + "\n---- there:\n" + Tail(about?.Output ?? ""));
			long before = watch.ElapsedMilliseconds;
			// Each step is one wait command of 0.05 seconds of game time.
			yield return "wait 0.05";
			// The rest of the 50 ms is slept away, so this process's game stays close to real time
			// for the other programs. Example: if the wait took 12 ms of wall time, the thread
			// sleeps 38 ms.
			int left = 50 - (int)(watch.ElapsedMilliseconds - before);
			if (left > 0) Thread.Sleep(left);
		}
	}

	/// <summary>
	/// Keeps only the last 6000 characters, so long logs do not swamp a failure message.
	/// </summary>
	static string Tail(string s) { return s.Length > 6000 ? s.Substring(s.Length - 6000) : s; }

	/// <summary>What the program printed for the commands; this process's frames go on meanwhile.</summary>
	sealed class Reply { public string Text = ""; }

	static IEnumerable<string> Ask(Started p, string commands, Reply reply, double seconds = 20)
	{
		// Marks where this question's output starts in the program's log.
		int mark = p.Output.Length;
		// "wait 0" is sent after the commands as an end marker: once its echo "> wait 0" shows up
		// after the mark, the program has printed everything for the commands before it.
		p.Send(commands + "\nwait 0");
		// This process keeps running frames while it waits, so both peers go on at the same time.
		// The timeout names the commands that were asked.
		foreach (string c in Until(() => p.Output.Substring(mark).Contains("> wait 0\n"), commands, p, seconds)) yield return c;
		string o = p.Output.Substring(mark);
		// The reply is the output from the mark up to the marker's echo, so it never includes the
		// marker.
		reply.Text = o.Substring(0, o.IndexOf("> wait 0\n"));
	}

	/// <summary>Asks again until the answer is the one expected.</summary>
	static IEnumerable<string> AskUntil(Started p, string commands, Func<string, bool> expected, string what, Reply reply, double seconds = 20)
	{
		// The clock covers all the questions together. Each Ask also keeps its own time limit.
		Stopwatch watch = Stopwatch.StartNew();
		do
		{
			// The limit is checked before each question, so a failure reports the last reply in
			// full. There is always at least one question.
			if (watch.Elapsed.TotalSeconds > seconds) Assert.Fail("Timed out waiting for " + what + "\n---- there:\n" + Tail(p.Output));
			foreach (string c in Ask(p, commands, reply)) yield return c;
		}
		while (!expected(reply.Text));
	}

	/// <summary>
	/// Null when no object named Game exists; the bool test is the engine's own check for a live
	/// object.
	/// </summary>
	static ActualGame Game { get { GameObject g = GameObject.Find("Game"); return g ? g.GetComponent<ActualGame>() : null; } }
	/// <summary>
	/// True only once the game is initialized and a player of that name is in its list.
	/// </summary>
	static bool InGame(string name) { return Game && Game.IsInitialized() && Game.playerList.Any(p => p.GetName() == name); }
	/// <summary>
	/// Looks for the exact text among the join and leave messages of the current connection.
	/// </summary>
	static bool Hud(string text) { return Connection.GetConnection().joinLeaveMessages.Any(t => t.Text == text); }

	/// <summary>
	/// {0} is the mode and {1} the map, as in the button names. The waits between the taps let each
	/// menu screen finish appearing before the next tap.
	/// </summary>
	const string HostPreset = "wait 0.5\ntap Button_Main_CreateGame\nwait 1.5\ntap Button_Mode_{0}\nwait 1.5\ntap Button_Map_{1}\nwait 1.5\ntap Summary_Play\nwait 3";
	/// <summary>
	/// Goes to the join panel, picks joining by IP, types the loopback address and joins.
	/// </summary>
	const string JoinByIP = "wait 0.5\ntap Button_Main_JoinGame\nwait 1.5\ntap Button_Online_IP\ntap TextField_IP\ntype 127.0.0.1\ntap Button_Online_Join";

	/// <summary>Hosts a preset match from the menu: Summary_Play's chain as far as the Waiting phase.</summary>
	static IEnumerable<string> Host(string mode, string map = "Spring")
	{
		// Every command is handed over on its own. The assertion runs only after the last wait,
		// once the match should be up as a server.
		foreach (string c in string.Format(HostPreset, mode, map).Split('\n')) yield return c;
		Assert.True(Game && Game.IsInitialized() && Network.isServer);
	}

	/// <summary>Lists a game on the master server as its host would (the game stays listed while the connection is open).</summary>
	void Listed(string type, string name, int players)
	{
		TcpClient c = new TcpClient();
		// Connects straight to the master server, as a host program would, without any game
		// running behind the listing.
		c.Connect(IPAddress.Loopback, MasterServer.port);
		opened.Add(c);
		// The fields are written in this order: game type, listing name, game port, connected
		// players, a maximum of 4 and false. The port is this process's game port.
		byte[] f = Wire.Frame(Wire.MsRegister, w => { w.Write(type); w.Write(name); w.Write(Network.gamePortHere); w.Write(players); w.Write(4); w.Write(false); });
		// The socket is kept in opened and not closed, so the listing stays until Dispose closes
		// it.
		c.GetStream().Write(f, 0, f.Length);
	}

	readonly List<TcpClient> opened = new List<TcpClient>();

	/// <summary>The creators that the join panel's rows show.</summary>
	static string[] Rows()
	{
		// Only active Creator objects whose parent is a HostEntry row count, in the order the
		// scene lists them. Their texts are trimmed of the name padding.
		return Engine.SceneObjects().Where(go => go.active && go.name == "Creator" && go.transform.parent.name.StartsWith("HostEntry"))
			.Select(go => go.GetComponent<SpriteText>().Text.Trim()).ToArray();
	}

	// ---- the jobs ----

	static int Lines(string output, string start) { return output.Split('\n').Count(l => l.StartsWith(start)); }

	[Fact]
	public void PresetMatchRegistersUnderItsPublicName()
	{
		// This test also reads the master server's own log of what it registers.
		Started ms = MasterServerProgram();
		string name = null;
		Here(Script());
		IEnumerable<string> Script()
		{
			foreach (string c in Host("DeathMatch")) yield return c;
			// The master server prints "register " when a host's listing arrives.
			foreach (string c in Until(() => ms.Output.Contains("register "), "the registration", ms)) yield return c;
			// Read while the game runs; it is checked only after Here returns.
			name = Game.GetMasterServerID();
			// Sent to the background, the game leaves the list until it comes back.
			yield return "pause";
			// Pausing should remove the listing, so the server should print "unregister ".
			foreach (string c in Until(() => ms.Output.Contains("unregister "), "the unregistration while paused", ms)) yield return c;
			yield return "resume";
			// Lines counts only lines that begin with the text, so "unregister " lines are not
			// counted. Two means the game registered once more on resume.
			foreach (string c in Until(() => Lines(ms.Output, "register ") == 2, "the registration on resume", ms)) yield return c;
			yield return "tap PauseButton";
			yield return "wait 1";
			yield return "tap Pause_BackToMenu";
			// Leaving through the pause menu should bring a second unregistration.
			foreach (string c in Until(() => Lines(ms.Output, "unregister ") == 2, "the unregistration", ms)) yield return c;
		}
		// The name must be "Alice" padded with three spaces, then the fixed dotted fields, one
		// digit from 1 to 4, a space and a number.
		Assert.Matches(@"^Alice   \.1\.01\.03\.10\.2\.1\.3\.[1-4]\. \d+$", name);
		// The part of the log line after the listing's first token: the quoted name, the loopback
		// address with the game port, and one player of four.
		string listed = " '" + name + "' at 127.0.0.1:" + Network.gamePortHere + ", players 1/4\n";
		// The registration and the unregistration must both show the same listing.
		Assert.Matches("(?m)^register \\S+" + System.Text.RegularExpressions.Regex.Escape(listed), ms.Output);
		Assert.Matches("(?m)^unregister \\S+" + System.Text.RegularExpressions.Regex.Escape(listed), ms.Output);
	}

	[Fact]
	public void JoinPanelListsTheGamesThisPlayerCanJoin()
	{
		Started ms = MasterServerProgram();
		// ConnectionTester's fields are static, so they are saved here and put back in the
		// finally, even when the script fails.
		bool wasPublic = ConnectionTester.publicAddress;
		ConnectionTester.NATStatus wasNat = ConnectionTester.natStatus;
		try { Here(Script()); }
		finally { ConnectionTester.publicAddress = wasPublic; ConnectionTester.natStatus = wasNat; }
		IEnumerable<string> Script()
		{
			yield return "wait 0.5";
			yield return "tap Button_Main_JoinGame";
			yield return "wait 1.5";
			// The panel's list request has to reach the master server before the game type can be
			// read from its log.
			foreach (string c in Until(() => ms.Output.Contains("list "), "a list request", ms)) yield return c;
			// This player is behind a port-restricted NAT (its connection test is stopped so that it stays so).
			GameObject.Find("ConnectionTester").active = false;
			ConnectionTester.publicAddress = false;
			ConnectionTester.natStatus = ConnectionTester.NATStatus.PortRestricted;
			// Takes the token after "list " up to the next space, so the listings below are made
			// under the game type this player asks for.
			string type = ms.Output.Split("list ")[1].Split(' ')[0];
			Listed(type, "Carol   .1.01.03.10.2.1.3.3. 11", 1);
			Listed(type, "Dave    .2.02.05.00.1.1.3.2. 12", 2);
			Listed(type, "Eve     .1.03.03.10.4.2.3.3. 13", 1);   // 9 players
			Listed(type, "Frank   .1.01.03.10.2.1.3.1. 14", 4);   // full
			Listed(type, "Gina    .2.01.03.00.2.1.3.4. 15", 1);   // behind a symmetric NAT
			Listed(type, "Hal#    .1.01.03.10.2.1.3.3. 16", 1);   // not a player name
			Listed(type, "Ivy     .1.07.03.10.2.1.3.3. 17", 1);   // no such map
			// Of the seven listings, only the first two are expected as rows; the others are
			// turned away for the reasons noted beside them.
			foreach (string c in Until(() => Rows().SequenceEqual(new[] { "Carol", "Dave" }), "Carol and Dave listed", ms)) yield return c;
			HostEntry carol = GameObject.Find("HostEntry1").GetComponent<HostEntry>();
			// The ping display holds only digits once Carol's ping has come back.
			foreach (string c in Until(() => carol.ping.currentValue.Trim().All(char.IsDigit), "Carol's ping", ms)) yield return c;
			// Carol's displays are compared in this order: time limit, kills, AI players,
			// connected players and player count.
			Assert.Equal(new[] { "3'", "10", "2", "1", "4" }, new[] { carol.timeLimit, carol.nbKills, carol.nbAI, carol.nbConnectedPlayers, carol.nbPlayers }.Select(d => d.currentValue));

			// Each mode button turns that mode off: Deathmatch hides Carol's row, and Carrot then
			// hides Dave's.
			yield return "tap Button_Online_Deathmatch";
			foreach (string c in Until(() => Rows().SequenceEqual(new[] { "Dave" }), "Carol filtered out", ms)) yield return c;
			yield return "tap Button_Online_Carrot";
			foreach (string c in Until(() => Rows().Length == 0 && GameObject.Find("NoGameAvailableMessage"), "no game available", ms)) yield return c;
			// With both modes turned off, both stored filter flags are 0.
			Assert.Equal(0, PlayerPrefs.GetInt("CARROT_FILTER_ON") + PlayerPrefs.GetInt("DEATHMATCH_FILTER_ON"));
			yield return "tap Button_Online_Carrot";
			yield return "tap Button_Online_Deathmatch";
			// The two mode buttons are turned back on, then the name filter is opened.
			yield return "tap Button_Online_Filter";
			yield return "tap TextField_NameFilter";
			yield return "type dav";
			// The lowercase "dav" still selects the row showing Dave.
			foreach (string c in Until(() => Rows().SequenceEqual(new[] { "Dave" }), "Dave found by name", ms)) yield return c;
			yield return "tap Button_Online_Filter";
			// Tapping the filter button again drops the name filter, so both rows come back.
			foreach (string c in Until(() => Rows().Length == 2, "both listed again", ms)) yield return c;

			// Three slow pings put a game on the blacklist; Refresh clears it.
			HostScrollList list = GameObject.Find("HostList").GetComponent<HostScrollList>();
			((List<string>)typeof(HostScrollList).GetField("blackList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(list))
				.Add("Carol   .1.01.03.10.2.1.3.3. 11");
			// The blacklist holds full listing names, so adding Carol's full name by reflection
			// hides her row.
			foreach (string c in Until(() => Rows().SequenceEqual(new[] { "Dave" }), "Carol blacklisted", ms)) yield return c;
			yield return "tap Button_Online_Refresh";
			// Refresh shows both rows again at once, with no waiting.
			Assert.Equal(2, Rows().Length);
		}
	}

	[Fact]
	public void ListedMatchIsJoinedFromTheJoinPanel()
	{
		Started ms = MasterServerProgram();
		// Started after the master server, so this peer gets that server's port.
		Started bob = Peer("Bob");
		Reply reply = new Reply();
		Here(Script());
		IEnumerable<string> Script()
		{
			foreach (string c in Host("DeathMatch")) yield return c;
			foreach (string c in Until(() => ms.Output.Contains("register "), "the registration", ms)) yield return c;
			bob.Send("wait 0.5\ntap Button_Main_JoinGame\nwait 1.5");
			// The master server logs each list it sends; this one must contain the game listed
			// above.
			foreach (string c in Until(() => ms.Output.Contains(": 1 game(s), 'Alice"), "Bob's list", ms)) yield return c;
			// The extra 0.6 seconds lets the join panel draw its rows before show prints them.
			foreach (string c in Ask(bob, "wait 0.6\nshow", reply)) yield return c;
			// The creator text keeps its padding to eight characters.
			Assert.Contains("HostEntry1/Creator: text \"Alice   \"", reply.Text);
			Assert.Contains("HostEntry1/NbKills: value \"10\"", reply.Text);
			Assert.Contains("HostEntry1/Mode: picture 1", reply.Text);
			Assert.Contains("HostEntry1/Map: picture 1", reply.Text);
			Assert.Contains("Button_Main_JoinGame: text \"Join game\", sprite Connected", reply.Text);
			bob.Send("tap Button_Online_Join");
			foreach (string c in Until(() => InGame("Bob"), "Bob in the game", bob)) yield return c;
			Assert.True(Hud("Bob joins the game"));
			// The joining peer prints this when it loads the level.
			foreach (string c in Until(() => bob.Output.Contains("LoadLevelAdditive Level01"), "Bob's game", bob)) yield return c;
			foreach (string c in Ask(bob, "wait 0.5\nshow", reply)) yield return c;
			Assert.Contains("text \"Alice joins the game\"", reply.Text);
			// Any scoreboard row may hold the joining player's name.
			Assert.Matches("ScoreBoard_P._Name: text \"Bob\"", reply.Text);
		}
	}

	static Vector2 RabbitIn(string rabbits, string name)
	{
		// The rabbits command prints "<name>: rabbit at <x> <y>".
		var m = System.Text.RegularExpressions.Regex.Match(rabbits, name + @": rabbit at (\S+) (\S+)");
		Assert.True(m.Success, name + " has no rabbit:\n" + rabbits);
		// The invariant culture makes a decimal point parse whatever the machine's locale is.
		return new Vector2(float.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture), float.Parse(m.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture));
	}

	[Fact]
	public void MatchIsJoinedByTypedAddressAndBothSeeTheRabbitsMove()
	{
		Started bob = Peer("Bob", "127.0.0.2");
		Reply before = new Reply(), after = new Reply();
		Here(Script());
		IEnumerable<string> Script()
		{
			foreach (string c in Host("DeathMatch")) yield return c;
			bob.Send(JoinByIP);
			foreach (string c in Until(() => InGame("Bob"), "Bob in the game", bob)) yield return c;
			Assert.True(Hud("Bob joins the game"));
			// Only the host can start play from the scoreboard.
			yield return "tap ScoreBoard_Start";
			foreach (string c in Until(() => Game.phase == Phase.Playing, "play", bob)) yield return c;
			// Bob runs there and his rabbit moves here; Alice runs here and hers moves there (a try where a bot stomps
			// the runner does not count).
			Player bobHere = Game.playerList.First(p => p.GetName() == "Bob"), alice = Game.playerMain;
			// There are at most three tries; one that ends in a death is dropped.
			bool seen = false;
			for (int i = 0; i < 3 && !seen; i++)
			{
				foreach (string c in Until(() => bobHere.rabbit, "Bob's rabbit", bob)) yield return c;
				Vector2 from = bobHere.rabbit.pos;
				int deaths = bobHere.deaths;
				// One second left, then half a second right, so the rabbit should end about half a
				// second's run away from where it started.
				foreach (string c in Ask(bob, "hold LeftArrow 1\nhold RightArrow 0.5", before)) yield return c;
				// It counts only if no death happened and this process saw the rabbit's x change
				// by more than one unit.
				seen = bobHere.deaths == deaths && Math.Abs(bobHere.rabbit.pos.x - from.x) > 1f;
			}
			Assert.True(seen, "Bob's rabbit stays put here");
			seen = false;
			for (int i = 0; i < 3 && !seen; i++)
			{
				// The "before" position comes from the other program's own rabbits output.
				foreach (string c in AskUntil(bob, "rabbits", r => r.Contains("Alice: rabbit at"), "Alice's rabbit there", before)) yield return c;
				int deaths = alice.deaths;
				yield return "hold LeftArrow 1";
				yield return "hold RightArrow 0.5";
				foreach (string c in AskUntil(bob, "rabbits", r => r.Contains("Alice: rabbit at"), "Alice's rabbit there", after)) yield return c;
				// The same test as above, made on the positions printed by the other program.
				seen = alice.deaths == deaths && Math.Abs(RabbitIn(after.Text, "Alice").x - RabbitIn(before.Text, "Alice").x) > 1f;
			}
			Assert.True(seen, "Alice's rabbit stays put there:\n" + before.Text + after.Text);

			// The pause menu's Back to menu, taken by the joined player, should remove that player
			// here.
			bob.Send("key Escape\nwait 1\ntap Pause_BackToMenu");
			foreach (string c in Until(() => !InGame("Bob"), "Bob gone", bob)) yield return c;
			Assert.True(Hud("Bob leaves the game"));

			// A second match hosted in the same run takes Bob again (each Messenger copy keeps its own maps).
			yield return "key Escape";
			yield return "wait 1";
			yield return "tap Pause_BackToMenu";
			yield return "wait 1";
			foreach (string c in Host("DeathMatch")) yield return c;
			bob.Send(JoinByIP);
			foreach (string c in Until(() => InGame("Bob"), "Bob in the second game", bob)) yield return c;
			Assert.True(Hud("Bob joins the game"));
			yield return "tap ScoreBoard_Start";
			foreach (string c in Until(() => Game.playerList.First(p => p.GetName() == "Bob").rabbit, "Bob's rabbit", bob)) yield return c;
			// After the second join, the other program sees this host's rabbit again.
			foreach (string c in AskUntil(bob, "rabbits", r => r.Contains("Alice: rabbit at"), "Alice's rabbit there", after)) yield return c;
		}
	}

	[Fact]
	public void CreateInsteadWhenNoGameIsListed()
	{
		Started ms = MasterServerProgram();
		Here(Script());
		IEnumerable<string> Script()
		{
			yield return "wait 0.5";
			yield return "tap Button_Main_JoinGame";
			yield return "wait 1.5";
			// Both the message and the create-instead button must be shown.
			foreach (string c in Until(() => GameObject.Find("NoGameAvailableMessage") && GameObject.Find("Button_Online_CreateInstead"), "no game", ms)) yield return c;
			yield return "tap Button_Online_CreateInstead";
			yield return "wait 3";
			yield return "tap Button_Mode_DeathMatch";
			// Choosing a mode after Create instead stores it in GAME_MODE.
			Assert.Equal("GAME_MODE_DEATHMATCH", PlayerPrefs.GetString("GAME_MODE"));
		}
	}

	[Fact]
	public void JoinButtonShowsWhetherTheMasterServerAnswers()
	{
		// A new free port where nothing listens yet, so the first attempts to reach the master
		// server fail.
		MasterServer.port = HostHarness.FreePort();
		bool notConnected = false;
		Here(Script());
		IEnumerable<string> Script()
		{
			yield return "wait 0.1";
			PackedSprite join = GameObject.Find("Button_Main_JoinGame").GetComponent<PackedSprite>();
			// The lobby's address is known: the master server is taken as reachable until it does not answer.
			foreach (string c in Until(() => join.playingAnim == "Connected", "Connected", null)) yield return c;
			yield return "wait 0.5";
			yield return "tap Button_Main_JoinGame";
			// Checked before every frame and never reset to false, so a NotConnected state is
			// caught even if it lasts only between two of Until's checks.
			Action look = () => notConnected |= join.playingAnim == "NotConnected" && GameObject.Find("NotConnectedMessage");
			Engine.BeforeFrame += look;
			try { foreach (string c in Until(() => notConnected, "NotConnected", null)) yield return c; }
			finally { Engine.BeforeFrame -= look; }
			// Started directly on the port chosen above, not through MasterServerProgram, which
			// would pick a new port. Start still registers it for disposal.
			Started ms = Start(new Started(Path.Combine(Built("stubs/MasterServer"), "MasterServer.dll"), MasterServer.port.ToString(), new Dictionary<string, string>()));
			// Once the server answers, the button goes back to Connected and the empty list brings
			// the no-game message.
			foreach (string c in Until(() => join.playingAnim == "Connected" && GameObject.Find("NoGameAvailableMessage"), "Connected", ms)) yield return c;
		}
	}

	[Fact]
	public void MatchEventsReachTheJoinedPlayerUntilTheHostLeaves()
	{
		Started bob = Peer("Bob");
		Reply reply = new Reply();
		Here(Script());
		IEnumerable<string> Script()
		{
			foreach (string c in Host("DeathMatch")) yield return c;
			bob.Send(JoinByIP);
			foreach (string c in Until(() => InGame("Bob"), "Bob in the game", bob)) yield return c;
			yield return "tap ScoreBoard_Start";
			// The joined side shows the warm-up text after the start.
			foreach (string c in AskUntil(bob, "show", r => r.Contains("Text_GetReady: text \"Get ready...\""), "the warm-up", reply)) yield return c;
			yield return "key Escape";
			yield return "wait 1";
			// A restart from the host's pause menu should show its message on the joined side.
			yield return "tap Pause_Restart";
			foreach (string c in AskUntil(bob, "show", r => r.Contains("\"The host restarted the game\""), "the restart", reply)) yield return c;
			foreach (string c in Until(() => Game.phase == Phase.Playing, "play", bob)) yield return c;
			Player alice = Game.playerMain, bobHere = Game.playerList.First(p => p.GetName() == "Bob");
			// Alice stomps Bob.
			foreach (string c in Until(() => bobHere.deaths > 0, "a stomp", bob))
			{
				// Drop is called only while both players have a rabbit.
				if (alice.rabbit && bobHere.rabbit) PlayingTests.Drop(alice, bobHere);
				yield return c;
			}
			// Bob's score strip has one display per player of the order the host sent, one of them at 1.
			foreach (string c in AskUntil(bob, "show", r => r.Contains("ScoreDigits(Clone): value \"1   \""), "the kill", reply)) yield return c;
			// Splitting on the text gives one more piece than it has matches. Example: three
			// players give four pieces, so there are three score displays.
			Assert.Equal(Game.playerList.Count, reply.Text.Split("ScoreDigits(Clone): value").Length - 1);
			((Deathmatch)Game.rules).SetTimeParameters(3, 0.5f);
			// The shortened time limit brings the end of play.
			foreach (string c in Until(() => Game.phase == Phase.LastPlayerAction, "the end of play", bob)) yield return c;
			string winner = Game.GetWinner().GetName();
			// The joined side must show a win or a loss, matching the winner the host found.
			foreach (string c in AskUntil(bob, "show", r => r.Contains(winner == "Bob" ? "\"You win!\"" : "\"You lose!\""), "the end of play there", reply)) yield return c;
			// The star belongs on the winner's scoreboard row on the joined side.
			foreach (string c in AskUntil(bob, "wait 0.3\nshow", r => Starred(r, winner), winner + "'s star", reply)) yield return c;
			yield return "tap ScoreBoard_Leave";
			foreach (string c in AskUntil(bob, "wait 0.5\nshow", r => r.Contains("Button_Main_CreateGame"), "Bob back at the menu", reply)) yield return c;
			// Leaving as the host sends the joined player back to the menu with this message.
			Assert.Contains("\"The creator left the game\"", reply.Text);
		}
	}

	/// <summary>The final scoreboard stars that player: the winner the host told.</summary>
	static bool Starred(string shown, string name)
	{
		// Finds the row digit of the scoreboard line with the name; the star must be in the same
		// row.
		var row = System.Text.RegularExpressions.Regex.Match(shown, "ScoreBoard_P(\\d)_Name: text \"" + name + "\"");
		// Example: if the name is in ScoreBoard_P2_Name, it looks for "ScoreBoard_P2_Star: sprite
		// Star".
		return row.Success && shown.Contains("ScoreBoard_P" + row.Groups[1].Value + "_Star: sprite Star");
	}

	[Fact]
	public void FullMatchRefusesThePlayer()
	{
		Started bob = Peer("Bob");
		Reply reply = new Reply();
		Here(Script());
		IEnumerable<string> Script()
		{
			foreach (string c in Host("DeathMatch")) yield return c;
			// The player cap is set to the players already present, so there is no free place.
			Game.maxPlayers = Game.playerList.Count;   // the other places are taken
			bob.Send(JoinByIP);
			foreach (string c in AskUntil(bob, "wait 0.2\nshow", r => r.Contains("\"Game is full\""), "the refusal", reply)) yield return c;
			// After the refusal the joining side no longer shows its connecting message, and its
			// Join button is still there.
			Assert.DoesNotContain("ConnectingMessage", reply.Text);
			Assert.Contains("Button_Online_Join", reply.Text);
			Assert.False(InGame("Bob"));
		}
	}

	/// <summary>Who carries carrots, as the rabbits command prints it, from this peer's game.</summary>
	static string Carried()
	{
		// One "<name> carrying <n>" line per player with carrots, in player-list order, so it can
		// be compared with CarriedIn's output.
		return string.Join("\n", Game.playerList.Where(p => p.carrotIdList.Count > 0).Select(p => p.GetName() + " carrying " + p.carrotIdList.Count));
	}

	static string CarriedIn(string rabbits)
	{
		// Reads each indented rabbits line, keeping the name (which may end with a space and a
		// digit) and its "carrying <n>" part, and builds the same text as Carried.
		return string.Join("\n", System.Text.RegularExpressions.Regex.Matches(rabbits, @"  (\S+(?: \d)?): .*, (carrying \d+)").Select(m => m.Groups[1].Value + " " + m.Groups[2].Value));
	}

	/// <summary>Alice's rabbit goes onto a free carrot until she carries one more.</summary>
	static IEnumerable<string> Capture(CarrotHunt rules, Started about)
	{
		// The count before the capture; the loop ends once it grows.
		int carried = Game.playerMain.carrotIdList.Count;
		foreach (string c in Until(() => Game.playerMain.carrotIdList.Count > carried, "Alice's capture", about))
		{
			// Each frame the rabbit is put on the first carrot that exists and is not taken, while
			// the rabbit exists.
			Carrot free = rules.carrotList.Cast<Carrot>().FirstOrDefault(k => k && !k.isTaken);
			if (free && Game.playerMain.rabbit) Game.playerMain.rabbit.pos = free.pos;
			yield return c;
		}
	}

	[Fact]
	public void LateJoinerGetsThePhaseTheClockAndTheCarriedCarrots()
	{
		Started bob = Peer("Bob");
		Reply reply = new Reply();
		Here(Script());
		IEnumerable<string> Script()
		{
			foreach (string c in Host("CarrotHunt", "Summer")) yield return c;
			yield return "tap ScoreBoard_Start";
			// Ten seconds lets play start before the other peer joins.
			yield return "wait 10";
			Assert.Equal(Phase.Playing, Game.phase);
			CarrotHunt rules = (CarrotHunt)Game.rules;
			bob.Send(JoinByIP);
			// Alice takes a carrot while Bob is connecting, before he asks for the game.
			foreach (string c in Until(() => Network.connections.Length > 0, "Bob's connection", bob)) yield return c;
			foreach (string c in Capture(rules, bob)) yield return c;
			foreach (string c in Until(() => InGame("Bob"), "Bob in the game", bob)) yield return c;
			// The host's remaining time, taken just before the joined side is asked.
			float remaining = Game.rules.GetRemainingTime();
			foreach (string c in Ask(bob, "show", reply)) yield return c;
			// In play (no Waiting scoreboard), carrot hunt, and the host's clock.
			Assert.DoesNotContain("ScoreBoard_Start", reply.Text);
			Assert.Contains("CarrotBar_Main/Carrot1: sprite Off", reply.Text);
			string clock = reply.Text.Split("RemainingTime_Display: text \"")[1].Split('"')[0];
			// The clock reads minutes and seconds, for example "1:05" is 65. It must lie within
			// two seconds under and one second over the host's value.
			Assert.InRange(int.Parse(clock.Split(':')[0]) * 60 + int.Parse(clock.Split(':')[1]), remaining - 2, remaining + 1);
			// Carried() != "" requires at least one carrier, so two empty texts do not count as
			// equal.
			foreach (string c in AskUntil(bob, "rabbits", r => Carried() != "" && CarriedIn(r) == Carried(), "the carried carrots", reply)) yield return c;
			// And a capture while Bob is in.
			foreach (string c in Capture(rules, bob)) yield return c;
			foreach (string c in AskUntil(bob, "rabbits", r => CarriedIn(r) == Carried(), "the capture", reply)) yield return c;
			Assert.Contains("Alice carrying", CarriedIn(reply.Text));
		}
	}

	[Fact]
	public void LostHostShowsConnectionLostAndTheMenu()
	{
		// Here the roles are swapped: the started program hosts and this process joins.
		Started alice = Peer("Alice");
		// show is appended so that the scoreboard's Start button is printed once the match is up.
		alice.Send(string.Format(HostPreset, "DeathMatch", "Spring") + "\nshow");
		Wait(() => alice.Output.Contains("ScoreBoard_Start: sprite Start"), "Alice's match", alice);
		Here(Script(), "Bob");
		IEnumerable<string> Script()
		{
			foreach (string c in JoinByIP.Split('\n')) yield return c;
			foreach (string c in Until(() => InGame("Alice") && InGame("Bob"), "Bob in Alice's game", alice)) yield return c;
			// Killing the host's process drops the connection without any goodbye.
			alice.Dispose();
			foreach (string c in Until(() => Hud("Connection lost"), "the message", alice)) yield return c;
			// Back at the menu, with no Game object left.
			foreach (string c in Until(() => GameObject.Find("Button_Main_CreateGame") && !Game, "the menu", alice)) yield return c;
		}
	}
}

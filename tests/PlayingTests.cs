// The in-game jobs (shared/game-map.md J13-J22, J32), each hosted from the menu's Launch and played through the
// host. Where a job needs a stomp or a capture, the test's hand moves a rabbit onto its target before a frame; the
// game's own collisions and rules decide.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Phase = ActualGame.GamePhase;

public class PlayingTests
{
	/// <summary>
	/// Set by a test and run by Hand before each frame. It sees the live ActualGame and can move
	/// rabbits before the game's own update. Launch clears it after its run.
	/// </summary>
	static Action<ActualGame> hand;

	static void Hand()
	{
		GameObject go = GameObject.Find("Game");
		// Skips frames until the "Game" object exists and reports IsInitialized, so a hand never
		// acts on a half-built game.
		if (hand != null && go && go.GetComponent<ActualGame>().IsInitialized()) hand(go.GetComponent<ActualGame>());
	}

	/// <summary>Hosts a game of that mode on the spring map from the menu (cute chosen before), then runs the commands.</summary>
	static string Launch(string mode, string then, RuntimePlatform platform = RuntimePlatform.Android)
	{
		HostHarness.FreshDevice(platform);
		PlayerPrefs.SetInt("GORE", 0);
		PlayerPrefs.SetString("USER_PROFILE_NAME", "Alice");
		// Subscribed only for this run; finally unsubscribes and clears hand, so the next test
		// starts without one even when an assert fails.
		Engine.BeforeFrame += Hand;
		try
		{
			// Menu path: Create game, the mode's button, the Spring map, then Play. Three seconds
			// follow for the game to host and load before the test's own commands.
			string output = HostHarness.Run("SplashScreen", "wait 1\ntap Button_Main_CreateGame\nwait 1.5\ntap Button_Mode_" + mode +
				"\nwait 1.5\ntap Button_Map_Spring\nwait 1.5\ntap Summary_Play\nwait 3\n" + then, platform);
			Assert.DoesNotContain("Exception", output);
			// Hosting must succeed, not only run without exceptions.
			Assert.DoesNotContain("Could not create server", output);
			return output;
		}
		finally { Engine.BeforeFrame -= Hand; hand = null; }
	}

	/// <summary>Goes on with the same run (the end of the last one closed the network: offline games only).</summary>
	static string Then(string commands)
	{
		// Leaves hand as it is, so a hand set between runs still acts.
		Engine.BeforeFrame += Hand;
		try
		{
			string output = HostHarness.Then(commands);
			Assert.DoesNotContain("Exception", output);
			return output;
		}
		finally { Engine.BeforeFrame -= Hand; }
	}

	static ActualGame Game { get { return GameObject.Find("Game").GetComponent<ActualGame>(); } }
	/// <summary>What each "show" printed, in order.</summary>
	static string[] Shows(string output) { return output.Split("> show\n").Skip(1).Select(s => s.Split("\n> ")[0]).ToArray(); }

	/// <summary>Puts one rabbit just above another, falling onto it: the next frame's collision is a stomp.</summary>
	internal static void Drop(Player top, Player under)
	{
		// Puts the attacker 0.75 above the victim, falling at 3 per second, with the victim held
		// still, so the next frame's contact comes from above.
		top.rabbit.pos = under.rabbit.pos + new Vector2(0f, 0.75f);
		top.rabbit.speed = new Vector2(0f, -3f);
		under.rabbit.speed = Vector2.zero;
	}

	static void Stomp(Player killer, Player victim)
	{
		int deaths = victim.deaths;
		// Up to ten 0.1 s steps, placing the killer again each step in case either rabbit moved or
		// respawned. Stops as soon as the victim's death count moves.
		for (int i = 0; i < 10 && victim.deaths == deaths; i++)
		{
			if (killer.rabbit && victim.rabbit) Drop(killer, victim);
			Then("wait 0.1\n");
		}
		// Exactly one more death, so a single stomp cannot have counted twice.
		Assert.Equal(deaths + 1, victim.deaths);
	}

	[Fact]
	public void CarrotHuntIsHostedCarriedCapturedAndWon()
	{
		int spawned = 0;
		hand = g =>
		{
			CarrotHunt rules = (CarrotHunt)g.rules;
			// Acts once: after the first placement, spawned is nonzero.
			if (g.phase != Phase.Playing || spawned > 0 || !g.playerMain.rabbit) return;
			// Carrots on the ground plus carried ones give the total spawned, 5 at the start of
			// play.
			spawned = rules.carrotList.Count + g.playerList.Sum(p => p.carrotIdList.Count);
			// Puts the main rabbit on the first carrot so the game's own pickup takes it; Carrot1
			// lit in the third show confirms this.
			g.playerMain.rabbit.pos = ((Carrot)rules.carrotList[0]).pos;
		};
		// wait 190 runs past the clock, which reads 2:5x just after Go, so the fourth show is the
		// end screen.
		string[] shows = Shows(Launch("CarrotHunt", "show\ntap ScoreBoard_Start\nwait 2\nshow\nwait 2\nshow\nwait 190\nshow\n" +
			"tap ScoreBoard_PlayAgain\nwait 1\nshow\ntap ScoreBoard_Leave\nwait 2\nshow\n"));
		Assert.Contains("ScoreBoard_P1_Name: text \"Alice\"", shows[0]);
		Assert.Contains("ScoreBoard/ScoreBoard_Start: sprite Start", shows[0]);
		Assert.Contains("Text_GetReady: text \"Get ready...\"", shows[1]);
		Assert.Equal(5, spawned);
		Assert.Contains("Text_Go: text \"Go!\"", shows[2]);
		Assert.Contains("RemainingTime_Display: text \"2:5", shows[2]);
		Assert.Contains("CarrotBar_Main/Carrot1: sprite On", shows[2]);
		Assert.Contains("_Star: sprite Star", shows[3]);
		Assert.Contains("ScoreBoard_PlayAgain: sprite PlayAgain", shows[3]);
		// PlayAgain brings back the start screen, and Leave returns to the menu.
		Assert.Contains("ScoreBoard_Start: sprite Start", shows[4]);
		Assert.Contains("Button_Main_CreateGame", shows[5]);
	}

	[Fact]
	public void DeathmatchScoresStompsUntilTheKillLimit()
	{
		float next = 0f;
		hand = g =>
		{
			// The first AI player that has a rabbit, so dead bots are passed over.
			Player bot = g.playerList.FirstOrDefault(p => p.isAI && p.rabbit);
			if (g.phase != Phase.Playing || Time.time < next || !g.playerMain.rabbit || bot == null) return;
			Drop(g.playerMain, bot);
			// One drop every half second leaves time for the stomp and the respawn.
			next = Time.time + 0.5f;
		};
		string output = Launch("DeathMatch", "tap ScoreBoard_Start\nwait 5\nshow\nwait 4\nshow\n");
		string[] shows = Shows(output);
		// The kill limit of 10 shows beside the scores.
		Assert.Contains("TotalKills: text \"(10)\"", shows[0]);
		Assert.Equal(10, Game.playerMain.deathmatchPoints);
		Assert.Contains("Text_YouWin: text \"You win!\"", shows[1]);
		Assert.Contains("ScoreDigits(Clone): value \"10  \"", shows[1]);
		Assert.Contains("[OpenFeint] score 1 submitted to 773386", output);
		Assert.Contains("[OpenFeint] achievement unlocked", output);
	}

	[Fact]
	public void SurvivalWavesCostLivesAndKeepTheMapRecord()
	{
		string output = Launch("Survival", "tap ScoreBoard_Start\nwait 4\nshow\n");
		Assert.Contains("Life4: sprite Hidden", output);
		Assert.Contains("RoundDisplay: text \"Round 1\"", output);
		Survival rules = (Survival)Game.rules;
		Player me = Game.playerMain;
		// The only enemy of round 1 is stomped without a life lost, which makes the round perfect.
		Stomp(me, rules.playerSurvivalList[0]);
		output = Then("wait 0.6\nshow\n");
		Assert.Contains("Text_PerfectRound: text \"Perfect round\"", output);
		Assert.Contains("Text_AddLife: text \"+1 life\"", output);
		Assert.Contains("[OpenFeint] score 1 submitted to 773376", output);
		output = Then("wait 2\nshow\n");
		Assert.Contains("RoundDisplay: text \"Round 2\"", output);
		// The fourth life icon, hidden at the start, lights up after the bonus life.
		Assert.Contains("Life4: sprite On", output);
		// The rounds survived are stored as the spring map's record.
		Assert.Equal(1, PlayerPrefs.GetInt("ACH_SURVIVAL_RECORDMAP_SPRING_INT"));

		// Five deaths: the first takes the bonus life and hides Life4 again, and the fifth ends
		// the game.
		for (int death = 1; death <= 5; death++)
		{
			Stomp(rules.playerSurvivalList.First(p => p.rabbit), me);
			output = Then("wait 0.6\nshow\n");
			if (death == 1) Assert.Contains("Life4: sprite Hidden", output);
		}
		Assert.Contains("Text_GameOver: text \"Game over\"", output);
		output = Then("wait 1.5\nshow\n");
		Assert.Contains("ScoreBoard_Rounds: text \"1\"", output);
		Assert.Contains("ScoreBoard_Record: text \"1\"", output);
		output = Then("tap ScoreBoard_Leave\nwait 2\ntap Button_Main_CreateGame\nwait 1.5\ntap Button_Mode_Survival\nwait 1.5\ntap Button_Map_Spring\nwait 1.5\nshow\n");
		Assert.Contains("Summary_Value_SurvivalRecord: value \"1\"", output);
	}

	[Fact]
	public void PauseMenuAndScoreBoardDuringPlay()
	{
		string output = Launch("DeathMatch", "tap ScoreBoard_Start\nwait 5\nkey Tab\nwait 0.5\nshow\ntap ScoreBoard_BackToPause\nwait 1\n" +
			"tap Pause_Music\ntap Pause_FX\ntap Pause_Controls_Left\nwait 2\nshow\ntap Pause_Help\nwait 1\nshow\ntouch 400 300\nwait 1\nshow\n" +
			"tap Pause_Resume\nwait 1\nshow\nkey Escape\nwait 1\ntap Pause_Restart\nwait 1\nshow\ntap PauseButton\nwait 1\ntap Pause_BackToMenu\nwait 2\nshow\n");
		// In order, the shows are: the scoreboard from Tab, the pause menu after the toggles, the
		// help page, after the touch, after Resume, after Restart, and the menu.
		string[] shows = Shows(output);
		Assert.Contains("ScoreBoard_Resume: sprite Resume", shows[0]);
		Assert.Contains("ScoreBoard_P1_Kills: value \"0\"", shows[0]);
		Assert.Contains("Pause_Music: sprite Off", shows[1]);
		Assert.Contains("Pause_Controls: sprite Joystick", shows[1]);
		// Both sound toggles stored as 0.
		Assert.Equal(0, PlayerPrefs.GetInt("MUSIC") + PlayerPrefs.GetInt("FX_SOUND"));
		Assert.Equal("CONTROLS_JOYSTICK", PlayerPrefs.GetString("CONTROLS"));
		Assert.Contains("HelpPage_Deathmatch: text", shows[2]);
		Assert.DoesNotContain("HelpPage_", shows[3]);
		// Back in play, the joystick chosen in the pause menu is shown and the clock still reads
		// 2:5x.
		Assert.Contains("Controls_1P_Joystick/Joystick_Jump: sprite Jump", shows[4]);
		Assert.Contains("RemainingTime_Display: text \"2:5", shows[4]);
		Assert.Contains("JoinLeaveMessage0: text \"Game restarted\"", shows[5]);
		Assert.Contains("Button_Main_CreateGame", shows[6]);
	}

	[Fact]
	public void TwoPlayersShareOneDevice()
	{
		// A first game only to get through the menu; the purchase that follows unlocks the custom
		// settings.
		Launch("Survival", "");
		RRInappBillingCallback.Succeeded("unlock");
		float left = 0f, right = 0f;
		// Records both rabbits' x once play starts; the left == 0 check keeps this to the first
		// Playing frame.
		hand = g => { if (g.phase == Phase.Playing && left == 0f) { left = g.playerLeft.rabbit.pos.x; right = g.playerRight.rabbit.pos.x; } };
		// Custom carrot hunt with two local players and AI turned down twice.
		string[] shows = Shows(Then("tap ScoreBoard_Leave\nwait 2\ntap Button_Main_CreateGame\nwait 1.5\ntap Button_Mode_Custom\nwait 1.5\n" +
			"tap Button_Custom_CarrotHunt\ntap NumericalButton_Custom_NbLocalPlayers_More\ntap NumericalButton_Custom_NbAIPlayers_Less\n" +
			"tap NumericalButton_Custom_NbAIPlayers_Less\ntap Button_Custom_Validate\nwait 1.5\ntap Button_Map_Spring\nwait 1.5\ntap Summary_Play\n" +
			"wait 3\nshow\ntap ScoreBoard_Start\nwait 3.5\nhold D 1\nhold LeftArrow 1\nshow\n"));
		Assert.Contains("_Name: text \"Guest\"", shows[0]);
		Assert.Contains("_Name: text \"Alice\"", shows[0]);
		Assert.Contains("Controls_2P_Arrows/Left_Arrows_Jump: sprite Jump", shows[1]);
		// Holding D moves the left player right and LeftArrow moves the right player left, each by
		// more than one unit.
		Assert.True(Game.playerLeft.rabbit.pos.x > left + 1f);
		Assert.True(Game.playerRight.rabbit.pos.x < right - 1f);
	}

	[Fact]
	public void EditorPaintsACellAndSavesTheLevel()
	{
		string saved = Path.Combine(Application.dataPath, "savedlevel.txt");
		File.Delete(saved);
		// Linux player: Ctrl+E, the 3 key, a touch at screen centre, then Ctrl+S to save.
		Launch("Survival", "keys LeftControl+E\nkey Alpha3\ntouch 400 240\nkeys LeftControl+S\n", RuntimePlatform.LinuxPlayer);
		string[] before = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Levels", "spring.txt")).Split('\n');
		string[] after = File.ReadAllText(saved).Split('\n');
		// Pairs each character of the shipped level with the one at the same row and column of the
		// saved file, keeping the pairs that differ.
		var changed = before.SelectMany((row, y) => row.Select((c, x) => (c, after[y][x]))).Where(p => p.Item1 != p.Item2);
		// Exactly one cell changed, and it now holds ':'.
		Assert.Equal(new[] { ':' }, changed.Select(p => p.Item2));
	}
}

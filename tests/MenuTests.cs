// The start menu's jobs (shared/game-map.md J3-J12, J27-J31), played from the splash screen through the host.
// Commands are separated by "; ".
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

public class MenuTests
{
	/// <summary>
	/// Starts a fresh host run at the splash screen, waits a second for the menu, then feeds the
	/// commands one per line. Any "Exception" in the printed output fails the test.
	/// </summary>
	static string Run(string commands, RuntimePlatform platform = RuntimePlatform.Android)
	{
		string output = HostHarness.Run("SplashScreen", "wait 1\n" + commands.Replace("; ", "\n"), platform);
		Assert.DoesNotContain("Exception", output);
		return output;
	}

	/// <summary>Goes on with the same run.</summary>
	static string Then(string commands)
	{
		// Unlike Run, this keeps the current scene and PlayerPrefs, so state left by earlier
		// commands carries on.
		string output = HostHarness.Then(commands.Replace("; ", "\n"));
		Assert.DoesNotContain("Exception", output);
		return output;
	}

	/// <summary>Runs on, giving a web request real time to answer, until the condition holds.</summary>
	static void WaitFor(Func<bool> condition)
	{
		// At most 100 rounds of 20 ms real sleep plus 0.1 s of game time, roughly 2 s real and 10
		// s game time, before the final assert fails.
		for (int i = 0; i < 100 && !condition(); i++) { Thread.Sleep(20); Then("wait 0.1"); }
		Assert.True(condition());
	}

	/// <summary>A device where the first choice (cute) was made before.</summary>
	static void Chosen(RuntimePlatform platform = RuntimePlatform.Android) { HostHarness.FreshDevice(platform); PlayerPrefs.SetInt("GORE", 0); }

	static StartMenu Menu { get { return GameObject.Find("StartMenu").GetComponent<StartMenu>(); } }
	/// <summary>
	/// Name of the panel the menu is currently on.
	/// </summary>
	static string Panel { get { return Menu.panelArray[Menu.currentPosition].name; } }
	/// <summary>
	/// Cuts the output from the echo of that command onward. If the command was never echoed,
	/// IndexOf gives -1 and Substring throws, failing the test.
	/// </summary>
	static string After(string output, string command) { return output.Substring(output.IndexOf("> " + command)); }
	/// <summary>
	/// Missing keys read as 0 and as the empty string, the PlayerPrefs defaults.
	/// </summary>
	static int Int(string key) { return PlayerPrefs.GetInt(key); }
	static string Str(string key) { return PlayerPrefs.GetString(key); }

	[Fact]
	public void FirstStartAsksCuteOrBloodyOnce()
	{
		HostHarness.FreshDevice();
		string output = Run("show; tap Button_Cute; wait 1; show");
		Assert.Contains("Cute or bloody", output);
		// The question shows in the first show but is gone once Button_Cute has been tapped.
		Assert.DoesNotContain("Cute or bloody", After(output, "tap"));
		Assert.Equal(0, Int("GORE"));
		// The notification counter is only written once a web request answers, so this waits in
		// real time.
		WaitFor(() => PlayerPrefs.HasKey("INGAME_NOTIFICATION"));
		Assert.Equal(2, Int("INGAME_NOTIFICATION"));
		// A second run on the same prefs goes straight past the question.
		Assert.DoesNotContain("Cute or bloody", Run("show"));
	}

	[Fact]
	public void PanelsFollowKeysBannerAndSwipe()
	{
		Chosen();
		Run("key Menu; wait 1.5");
		Assert.Equal("OptionsPanel", Panel);
		Then("key Escape; wait 1.5; tap Button_Main_CreateGame; wait 1.5; key RightArrow; wait 1.5");
		Assert.Equal("MapPanel", Panel);
		// Reads a banner button's material colour, which marks the panel being shown.
		Func<string, Color> icon = n => Menu.currentBanner.transform.Find("Button_Banner_" + n).renderer.material.GetColor("_Color");
		Assert.Equal(Parameters.colorIconActive, icon("Map"));
		Assert.Equal(Parameters.colorIconInactive, icon("Main"));
		Then("tap Button_Banner_Mode; wait 1.5");
		Assert.Equal("ModePanel", Panel);
		// A swipe leftward from x 600 to 100 moves from ModePanel to MapPanel.
		Then("swipe 600 240 100 240; wait 1.5");
		Assert.Equal("MapPanel", Panel);
		Then("tap Button_Banner_Main; wait 1.5; key Return; wait 1.5");
		Assert.Equal("OnlinePanel", Panel);
		Then("key Escape; wait 1.5; key Menu; wait 1.5");
		Assert.Equal("OptionsPanel", Panel);
		// Return on the main panel opens the join panel each time; the Menu key opens the options from any layout.
		Then("key Escape; wait 1.5; key Escape; wait 1.5; key Return; wait 1.5");
		Assert.Equal("OnlinePanel", Panel);
		Then("key Escape; wait 1.5; tap Button_Main_CreateGame; wait 1.5; key Escape; wait 1.5; key Menu; wait 1.5");
		Assert.Equal("OptionsPanel", Panel);
	}

	[Fact]
	public void EscapeOnMainAsksBeforeQuitting()
	{
		Chosen();
		string output = Run("key Escape; wait 0.5; show; tap Button_Quit_No; wait 0.5; show; key Escape; wait 0.5; tap Button_Quit_Yes; show");
		Assert.Contains("Quit the game?", output);
		Assert.DoesNotContain("Quit the game?", After(output, "tap Button_Quit_No"));
		// Once Yes is tapped the run ends, so the last show is never echoed.
		Assert.DoesNotContain("> show", After(output, "tap Button_Quit_Yes"));
	}

	[Fact]
	public void HundredthMenuRabbitUnlocksAchievement()
	{
		Chosen();
		// One short of a hundred, so the first rabbit hit is the hundredth.
		PlayerPrefs.SetInt("ACH_100MENUKILLS_INT", 99);
		string output = Run("tap Rabbit; show; wait 0.2; tap Rabbit; show; wait 0.2; tap Rabbit; show; wait 1");
		Assert.Equal(1, Int("ACH_100MENUKILLS"));
		Assert.Contains("[OpenFeint] achievement unlocked 822642", output);
		Assert.Contains("Achievement: you hit 100 menu bunnies", output);
		Assert.Contains("NoGoreSplash(Clone): sprite Stars", output);
		// Three rabbits were hit, yet the menu world still lists 25.
		Assert.Equal(25, Menu.world.rabbitList.Count);
	}

	[Fact]
	public void CreditsRollToTheEndAndLinkToTheMakers()
	{
		Chosen();
		string output = Run("tap Button_Main_Credits; wait 2; show; tap Button_Credits_AlleNia; wait 12; show");
		Assert.Contains("Thanks for playing", output);
		Assert.Contains("[OpenURL] http://www.", output);
		// After twelve more seconds the roll has ended and its closing text is gone.
		Assert.DoesNotContain("Thanks for playing", After(output, "wait 12"));
		// The menu takes input again once the credits are over.
		Assert.True(Menu.buttonsEnabled && !Menu.showingCredits);
	}

	[Fact]
	public void NewNotificationsShowInOrderUntilReadOrPutOff()
	{
		Chosen();
		// Notifications numbered 4 or below count as already read.
		PlayerPrefs.SetInt("INGAME_NOTIFICATION", 4);
		string file = Path.Combine(HostHarness.WebRoot, "notifications", "notifications.txt"), served = File.ReadAllText(file);
		// The lines the menu must pass over (an old number, other kinds of line, a non-number)
		// surround the two it shows; the second of those carries a link.
		File.WriteAllText(file, "% news\nA;3;Old\nA;5;Five|b\nI;6;Phone\nW;8;Web\nD;9;Debug\nA;x;Bad\nG;7;Seven|x|y;http://news.example/7\n");
		// The served file is shared by every run, so finally writes it back even when an assert
		// fails.
		try
		{
			// An empty run only loads the menu; the notification appears once its request has been
			// served.
			Run("");
			WaitFor(() => GameObject.Find("Notification"));
			string output = Then("show; tap Button_Notification_OK; wait 0.2; show; tap Button_Notification_URL; tap Button_Notification_NotNow; wait 0.2; show");
			// Older, other platforms' and broken lines are skipped: "Seven" comes right after "Five".
			Assert.Contains("Line1: text \"Five\"", output);
			Assert.Contains("Line1: text \"Seven\"", After(output, "tap Button_Notification_OK"));
			Assert.Contains("[OpenURL] http://news.example/7", output);
			Assert.DoesNotContain("Notification_Line", After(output, "tap Button_Notification_NotNow"));
			// Only the notification closed with OK is recorded: "Five" moves the counter from 4 to
			// 5, and "Seven", put off with NotNow, leaves it at 5.
			Assert.Equal(5, Int("INGAME_NOTIFICATION"));
		}
		finally { File.WriteAllText(file, served); }
	}

	[Fact]
	public void HelpPageOpensAndTheNextTouchClosesIt()
	{
		Chosen();
		string output = Run("tap Button_Main_CreateGame; wait 1.5; tap Button_Info; wait 1; show; touch 400 240; wait 0.5; show");
		Assert.Contains("HelpPage_Mode: text", output);
		// Any touch after the help page is up closes it.
		Assert.DoesNotContain("HelpPage_Mode", After(output, "touch"));
	}

	[Fact]
	public void PresetModeAndMapAreStoredAndSummarised()
	{
		Chosen();
		string output = Run("tap Button_Main_CreateGame; wait 1.5; tap Button_Mode_Survival; wait 1.5; tap Button_Map_Winter; wait 1.5; show");
		// A preset sets only GAME_MODE; on a fresh device CUSTOM_GAME_MODE still reads carrot
		// hunt.
		Assert.Equal("GAME_MODE_SURVIVAL GAME_MODE_CARROTHUNT MAP_WINTER", Str("GAME_MODE") + " " + Str("CUSTOM_GAME_MODE") + " " + Str("MAP"));
		Assert.Equal("SummaryPanel", Panel);
		Assert.Contains("Winter Valley\", sprite On", output);
		Assert.Contains("Summary_Map: sprite Winter", output);
		Assert.Contains("Summary_Mode: picture 3", output);
		Assert.Contains("Summary_Value_SurvivalRecord: value \"0\"", output);
		Assert.Equal(Parameters.colorIconActive, GameObject.Find("Button_Mode_Survival").GetComponent<PackedSprite>().color);

		// Picking a mode again from the banner goes on to the map panel, and the deathmatch
		// summary shows its 10 kills.
		Then("tap Button_Banner_Mode; wait 1.5; tap Button_Mode_DeathMatch; wait 1.5");
		Assert.Equal("GAME_MODE_DEATHMATCH", Str("CUSTOM_GAME_MODE"));
		Assert.Equal("MapPanel", Panel);
		Assert.Equal("10", GameObject.Find("Summary_Value_NbKills").GetComponent<TextDisplayer>().currentValue);
	}

	[Fact]
	public void CustomGameLeadsToTheUpgradeScreenUntilBought()
	{
		Chosen();
		string output = Run("tap Button_Main_CreateGame; wait 1.5; tap Button_Mode_Custom; wait 1.5; tap NumericalButton_Custom_NbKills_More; " +
			"tap Button_Custom_Validate; wait 1.5; tap Button_Custom_Upgrade; wait 1; show; tap Button_Upgrade_Tapjoy; wait 1; pause; resume; " +
			"tap Button_Upgrade_Buy; wait 1; show; tap Button_Upgrade_Back; wait 1");
		// Without the upgrade the More tap leaves the stored kill count at 10; once upgraded, the
		// same tap gives 20.
		Assert.Equal(10, Int("CUSTOM_DM_KILL_COUNT"));
		Assert.Contains("Upgrade_Balance: text \"Current balance: 0\"", output);
		Assert.Contains("showOfferWall()", output);
		// Back from the offer wall, the balance is asked again.
		Assert.Contains("fetchTapPoints()", After(output, "resume").Split("\n> ")[0]);
		Assert.Contains("text \"Purchase failed, sorry!\"", output);
		Assert.Contains("[scene] LoadLevel StartMenu", After(output, "tap Button_Upgrade_Back"));
		Assert.Null(GameObject.Find("UpgradeScreen"));
		Assert.False(PlayerPrefs.HasKey("UPGRADED"));

		// Reports a successful purchase through the billing callback; half a second later the menu
		// shows the unlocked top.
		RRInappBillingCallback.Succeeded("unlock");
		Then("wait 0.5");
		Assert.Equal(1, Int("UPGRADED"));
		Assert.Null(GameObject.Find("Top_Locked"));
		Assert.NotNull(GameObject.Find("Top_Unlocked"));
	}

	[Fact]
	public void LinuxPlayersFullVersionLeavesAndroidLite()
	{
		Chosen(RuntimePlatform.LinuxPlayer);
		Run("show", RuntimePlatform.LinuxPlayer);
		Assert.True(PlayerPrefs.HasKey("UPGRADED"));
		// Same prefs on Android: the UPGRADED key set by the Linux run does not make this the full
		// version.
		string android = Run("show");
		Assert.Contains("Top_Locked: text \"Lite version\"", android);
		Assert.DoesNotContain("Full version", android);
	}

	[Fact]
	public void UpgradedCustomControlsStoreTheirKeysWithinSixPlayers()
	{
		Chosen();
		Run("");
		// The purchase goes through before the custom panel is opened, so its controls are no
		// longer locked.
		RRInappBillingCallback.Succeeded("unlock");
		Then("wait 1; tap Button_Main_CreateGame; wait 1.5; tap Button_Mode_Custom; wait 1.5; tap Button_Custom_Deathmatch; " +
			"tap NumericalButton_Custom_NbKills_More; tap NumericalButton_Custom_NbAIPlayers_More; tap NumericalButton_Custom_NbAIPlayers_More; " +
			"tap NumericalButton_Custom_NbLocalPlayers_More; tap NumericalButton_Custom_Duration_Less; tap Button_Custom_Difficulty_Right; " +
			"tap Button_Custom_PublicOnOff; tap NumericalButton_Custom_NbGuestPlayers_More; wait 0.5");
		Assert.Equal("GAME_MODE_DEATHMATCH", Str("CUSTOM_GAME_MODE"));
		// kills, bots (guests give way), local players (guests give way again), minutes, bot level, public (guests locked)
		Assert.Equal(new[] { 20, 4, 2, 0, 2, 2, 0 }, new[] { Int("CUSTOM_DM_KILL_COUNT"), Int("CUSTOM_DM_BOT_COUNT"), Int("CUSTOM_LOCAL_COUNT"),
			Int("CUSTOM_GUEST_COUNT"), Int("CUSTOM_DM_TIME_LIMIT"), Int("CUSTOM_DM_BOT_LEVEL"), Int("CUSTOM_PUBLIC_GAME") });
		Then("tap Button_Custom_Survival; tap Button_Custom_Validate; wait 1.5");
		Assert.Equal("GAME_MODE_SURVIVAL", Str("CUSTOM_GAME_MODE"));
		Assert.Equal("MapPanel", Panel);
	}

	[Fact]
	public void OptionsAreStoredAndApplied()
	{
		Chosen();
		Run("tap Button_Main_Profile; wait 1.5; tap Button_Options_MusicOnOff; tap Button_Options_FXSoundOnOff; " +
			"tap Button_Options_Gore; tap Button_Options_Controls_Left; tap Button_Options_Validate; wait 1.5");
		// Music and FX sound turned off, gore turned on.
		Assert.Equal(new[] { 0, 0, 1 }, new[] { Int("MUSIC"), Int("FX_SOUND"), Int("GORE") });
		Assert.Null(GameObject.Find("MainMusic"));
		Assert.False(Menu.FXSoundOn);
		Assert.Equal("CONTROLS_JOYSTICK", Str("CONTROLS"));
		Assert.Equal("MainPanel", Panel);
	}

	[Fact]
	public void PlayerNameIsCleanedAndStored()
	{
		Chosen(RuntimePlatform.WindowsWebPlayer);
		// On a web player the menu gives the name field the focus by itself.
		string output = Run("tap Button_Main_Profile; wait 1.5; type Bob <the> #1 Rabbit!; wait 0.2; show", RuntimePlatform.WindowsWebPlayer);
		// "<", ">" and "#" are dropped while spaces and "!" stay, so "Bob <the> #1 Rabbit!" is
		// stored as "Bob the 1 Rabbit!".
		Assert.Equal("Bob the 1 Rabbit!", Str("USER_PROFILE_NAME"));
		Assert.Contains("TextField_Name: field \"Bob the 1 Rabbit!\"", output);
	}

	[Fact]
	public void OpenFeintDashboardOnlyWhereOffered()
	{
		Chosen();
		Assert.Contains("[OpenFeint] dashboard opened", Run("tap Button_Main_OpenFeint; wait 0.5"));
		Chosen(RuntimePlatform.LinuxPlayer);
		Assert.DoesNotContain("dashboard opened", Run("tap Button_Main_OpenFeint; wait 0.5", RuntimePlatform.LinuxPlayer));
	}

	[Fact]
	public void OwnAdFirstThenBannerAdsWhileNotUpgraded()
	{
		Chosen();
		// The banner's state is static; an earlier run in this process may have left it showing.
		typeof(MyTapjoy).GetField("showingBanner", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
		string output = Run("show; wait 8; show");
		Assert.Contains("OurOwnAd: sprite Ad", output);
		// No ad is fetched before the 8-second wait; until then only the game's own ad shows.
		Assert.DoesNotContain("fetchNewAd", output.Substring(0, output.IndexOf("> wait 8")));
		Assert.Contains("fetchNewAd()", After(output, "wait 8"));
	}
}

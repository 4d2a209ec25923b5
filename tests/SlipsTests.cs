/*
 * Checks behaviour across the pause menu, physics, bot AI, input, menus, host list, achievements,
 * level loading, network streaming and the level editor. Most tests build only the components they
 * need with TestStage.Idle, set just the fields the code under test reads, and call that code
 * directly. Private fields, methods and nested types are reached through reflection. Keys pressed
 * with Input.PressKey are released in finally blocks, so a failed assertion does not leave a key
 * held for the next test. Two tests run whole scenes from scripted HostHarness.Run input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class PauseMenuSlipTests
{
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void UnpauseBringsBackAmbientSoundsWhenFxAreOn(bool fx)
	{
		Engine.Reset();
		ActualGame game = TestStage.Idle<ActualGame>("Game");
		PauseMenu menu = TestStage.Idle<PauseMenu>("PauseMenu");
		menu.game = game;
		GameObject water = new GameObject("SoundLocator_water");
		water.active = false; // as Pause left it
		game.ambientSoundGameObject = new List<GameObject> { water };
		// With FX off, the water locator must stay inactive after Unpause; with FX on, it comes
		// back.
		game.FXSoundOn = fx;
		game.isInPause = true;

		menu.Unpause();

		Assert.Equal(fx, water.active);
		Assert.False(game.isInPause);
	}

	/// <summary>
	/// The constraint lets PixelTickBox be built here as well, since it derives from PixelButton.
	/// </summary>
	static T Widget<T>(string name) where T : PixelButton, new()
	{
		GameObject go = new GameObject(name);
		go.active = false;
		T button = go.AddComponent<T>();
		button.packedSprite = go.AddComponent<PackedSprite>();
		// Activated only after packedSprite is set, so the sprite is wired before the button goes
		// live.
		go.active = true;
		return button;
	}

	[Fact]
	public void HelpPagesHideThePauseButtonsUntilTheyClose()
	{
		Engine.Reset();
		ActualGame game = TestStage.Idle<ActualGame>("Game");
		game.gameMode = ActualGame.GameMode.CarrotHunt;
		game.world = TestStage.Idle<CellWorld>("World");
		PauseMenu menu = game.pauseMenu = TestStage.Idle<PauseMenu>("PauseMenu");
		// All seven pause-menu buttons start active; they must hide while help shows and reappear
		// once it closes.
		PixelButton[] buttons = {
			menu.restartButton = Widget<PixelButton>("Restart"),
			menu.backToMenuButton = Widget<PixelButton>("Menu"),
			menu.helpButton = Widget<PixelButton>("Help"),
			menu.toggleMusicButton = Widget<PixelTickBox>("Music"),
			menu.toggleFxButton = Widget<PixelTickBox>("Fx"),
			menu.showScoreButton = Widget<PixelButton>("Score"),
			menu.resumeButton = Widget<PixelButton>("Resume"),
		};
		Connection connection = TestStage.Idle<Connection>("Connection");
		connection.game = game;
		connection.joinLeaveMessages = new List<SpriteText>();
		// Every help page gets an object; the game mode is CarrotHunt, so the carrot hunt page is
		// the one expected to show.
		connection.helpPage_CarrotHunt = new GameObject("Help carrot hunt");
		connection.helpPage_Deathmatch = new GameObject("Help deathmatch");
		connection.helpPage_Survival = new GameObject("Help survival");
		connection.helpPage_Teleport = new GameObject("Help teleport");
		connection.helpPage_Back = new GameObject("Help back");

		// Help displayed over a black overlay is the state in which pages appear.
		menu.helpDisplayed = menu.helpOverlayIsBlack = true;
		connection.Update();
		Assert.True(connection.helpPage_CarrotHunt.active);
		Assert.All(buttons, b => Assert.False(b.gameObject.active));

		// Clearing helpDisplayed alone must hide the page and restore the buttons on the next
		// Connection.Update.
		menu.helpDisplayed = false;
		connection.Update();
		Assert.False(connection.helpPage_CarrotHunt.active);
		Assert.All(buttons, b => Assert.True(b.gameObject.active));
	}
}

public class PhysicCellEntitySlipTests
{
	static PhysicCellEntity Body()
	{
		// Each call resets the engine and returns a fresh body with only a world attached.
		Engine.Reset();
		PhysicCellEntity body = TestStage.Idle<PhysicCellEntity>("Body");
		body.world = TestStage.Idle<CellWorld>("World");
		return body;
	}

	/// <summary>A client receives the pad's direction from the server; its own jumpPadDir was never set.</summary>
	[Theory]
	[InlineData(1, 6f, 6f)]
	[InlineData(-1, -6f, 6f)]
	[InlineData(0, 0f, 12f)]
	public void NetworkJumpPadLaunchesAlongTheReceivedDirection(int dir, float x, float y)
	{
		PhysicCellEntity body = Body();

		body.JumpPadNetwork(dir, 0f);

		// Direction 1 gives (6, 6), -1 gives (-6, 6) and 0 gives (0, 12): a sideways launch splits
		// its speed between x and y.
		Assert.Equal(new Vector2(x, y), body.speed);
	}

	[Theory]
	[InlineData(CellWorld.Env.Ground, 3f)]
	public void SpeedOnFloorIsCappedByThatFloorsLimit(CellWorld.Env env, float cap)
	{
		PhysicCellEntity body = Body();
		body.env = env;
		body.speed = new Vector2(8f, 0f);

		body.DoSpeedLimit();

		// A speed of 8 on ground is cut to 3, compared to four decimals.
		Assert.Equal(cap, body.speed.x, 4);
	}
}

public class PlayerAISlipTests
{
	[Fact]
	public void JumpIsHeldWhileRisingAndReleasedOnceFalling()
	{
		Engine.Reset();
		PlayerAI ai = TestStage.Idle<PlayerAI>("Bot");
		ai.rabbit = TestStage.Idle<Rabbit>("Rabbit");
		ai.world = TestStage.Idle<CellWorld>("World");
		// actualGame is private, so it is set through reflection.
		typeof(PlayerAI).GetField("actualGame", BindingFlags.NonPublic | BindingFlags.Instance)
			.SetValue(ai, TestStage.Idle<ActualGame>("Game"));
		ai.jumpType = PlayerAI.JumpType.Weak; // held at most 0.03 s, less than a frame
		ai.startJump();

		Engine.Frame();
		ai.rabbit.speed.y = 5f;
		// After one frame the Weak jump's hold time has passed, yet the jump stays held while the
		// rabbit rises.
		Assert.True(ai.GetJump());

		Engine.Frame();
		ai.rabbit.speed.y = -5f;
		// Once speed.y turns negative, the jump is released.
		Assert.False(ai.GetJump());
	}

	/// <summary>A move (all air cells) is stored once when its mirror is itself, i.e. it starts and ends in the middle column.</summary>
	[Theory]
	[InlineData(1, 2, 0, 0, 0, 1, true)]  // straight up
	[InlineData(3, 3, 1, 2, 1, 0, true)]  // straight down, three wide
	[InlineData(3, 2, 1, 0, 2, 1, false)] // up and right
	[InlineData(2, 2, 0, 0, 1, 1, false)] // even width: no middle column
	public void MirrorOfAMoveIsNullOnlyWhenItIsTheSameMove(int width, int height, int sx, int sy, int ex, int ey, bool same)
	{
		// Model is private and nested, so it is built and filled through reflection; its
		// constructor takes width, then height.
		Type model = typeof(PlayerAI).GetNestedType("Model", BindingFlags.NonPublic);
		object move = Activator.CreateInstance(model, width, height);
		model.GetField("startX").SetValue(move, sx);
		model.GetField("startY").SetValue(move, sy);
		model.GetField("endX").SetValue(move, ex);
		model.GetField("endY").SetValue(move, ey);

		object mirror = model.GetMethod("generateSymmetricCopy").Invoke(move, null);

		// For width 3 the middle column is 1: start and end at column 1 give null, while ending at
		// column 2 gives a real mirror; width 2 has no middle, so it always gets one.
		Assert.Equal(same, mirror == null);
	}

	/// <summary>On the spring pad at (23,3), a checkpoint 2 columns right and 4 rows up is a floating-obstacle move, not an oblique jump.</summary>
	[Fact]
	public void JumpPadToACheckpointTwoColumnsAwayIsAFloatingObstacleMove()
	{
		// Runs the game from the splash screen through the menus into a deathmatch on the spring
		// map, so a real level and its pads are loaded.
		HostHarness.FreshDevice();
		PlayerPrefs.SetInt("GORE", 0);
		PlayerPrefs.SetString("USER_PROFILE_NAME", "Alice");
		HostHarness.Run("SplashScreen", "wait 1\ntap Button_Main_CreateGame\nwait 1.5\ntap Button_Mode_DeathMatch\nwait 1.5\n" +
			"tap Button_Map_Spring\nwait 1.5\ntap Summary_Play\nwait 3\ntap ScoreBoard_Start\nwait 1\n");
		// The first bot in the list that has a rabbit.
		PlayerAI ai = GameObject.Find("Game").GetComponent<ActualGame>().playerList.OfType<PlayerAI>().First(p => p.rabbit);
		Action<string, object> set = (n, v) => typeof(PlayerAI).GetField(n, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ai, v);
		// The centre of cell (23,3), on the pad.
		ai.rabbit.pos = new Vector2(23.5f, 3.5f);
		set("positionTarget", new PlayerAI.IntPair(25, 7)); // its first step from the pad is (25,7) itself
		set("rabbitTarget", null);
		ai.behavior = PlayerAI.Behavior.Explorer;
		// Explorer behaviour with 100 s left, and no move under way.
		ai.behaviorEndTime = Time.time + 100f;
		ai.inMove = false;
		// Both computation markers go to -1, earlier than any real time or frame.
		ai.lastComputationTime = -1f;
		PlayerAI.lastFrameWithComputation = -1;

		ai.Update();

		// Update must start a move, and its type must be FloatingObstacle.
		Assert.True(ai.inMove);
		Assert.Equal(PlayerAI.MoveType.FloatingObstacle, ai.moveType);
	}
}

public class InputJoystickSlipTests
{
	[Fact]
	public void JoystickRestsWhenNothingTouchesIt()
	{
		Engine.Reset();
		// Releases all input and runs one frame, so no touch is present.
		Input.Release();
		Engine.Frame();
		InputJoystick joystick = TestStage.Idle<InputJoystick>("Joystick");
		joystick.validRegion = TestStage.Idle<InputRegion>("Region");
		// controlTouch starts at the centre; with no touch it must stay there and the horizontal
		// axis must read 0.
		joystick.center = joystick.controlTouch = new Vector2(0.5f, 0.5f);
		joystick.calibrated = true;

		Assert.Equal(0f, joystick.GetAxis(InputJoystick.Axis.Horizontal));
		Assert.Equal(new Vector2(0.5f, 0.5f), joystick.controlTouch);
	}
}

public class InputTouch25ButtonsSlipTests
{
	[Theory]
	[InlineData(KeyCode.LeftArrow, -1f)]
	[InlineData(KeyCode.RightArrow, 1f)]
	public void ArrowKeysMoveTheirOwnWayWhenNothingTouches(KeyCode key, float control)
	{
		Engine.Reset();
		Input.Release();
		Engine.Frame();
		InputTouch25Buttons input = TestStage.Idle<InputTouch25Buttons>("Input");
		input.leftRightRegion = TestStage.Idle<InputRegion>("Region");
		// No touch reaches the region, so the arrow key alone sets lateral control: -1 for left, 1
		// for right.
		Input.PressKey(key);
		try { Assert.Equal(control, input.GetLateralControl()); }
		finally { Input.ReleaseKey(key); }
	}
}

public class MenuScreenOverlaySlipTests
{
	[Fact]
	public void LaunchingOverAHelpPageFadesToBlack()
	{
		Engine.Reset();
		Connection connection = Connection.connection = TestStage.Idle<Connection>("Connection");
		connection.connectingMessage = new GameObject("Connecting");
		connection.connectingMessage.active = false;
		MenuScreenOverlay overlay = TestStage.Idle<MenuScreenOverlay>("Overlay");
		overlay.menu = TestStage.Idle<StartMenu>("Menu");
		overlay.blackOverlayObject = new GameObject("Black");
		overlay.blackOverlayObject.AddComponent<Renderer>();
		// Called by hand, because the object is inactive.
		overlay.Awake();
		// Each run is 60 calls to Update, each followed by a frame.
		Action run = () => { for (int i = 0; i < 60; i++) { overlay.Update(); Engine.Frame(); } };
		overlay.menu.firstChoiceMade = true;
		run();
		overlay.menu.showingHelpPage = new GameObject("Help");
		run();
		// A help page shown after the first choice makes the overlay gray.
		Assert.True(connection.menuOverlayIsGray);

		connection.launchingGame = true;
		run();
		// Launching while that page is still up must turn the overlay black.
		Assert.True(connection.menuOverlayIsBlack);
	}
}

public class RowDisplayRegionSlipTests
{
	[Theory]
	[InlineData(0, 0)]
	[InlineData(2, 2)]
	[InlineData(3, 1)]  // past the last row
	public void SetRowTakesRowsFromZeroToTheLast(int row, int selected)
	{
		Engine.Reset();
		RowDisplayRegion region = TestStage.Idle<RowDisplayRegion>("Region");
		// Three rows means valid rows are 0 to 2; row 3 is refused and rowCurrent keeps its
		// earlier 1.
		region.rowCount = 3;
		region.rowCurrent = 1;

		region.SetRow(row);

		Assert.Equal(selected, region.rowCurrent);
	}
}

public class HostScrollListSlipTests
{
	/// <summary>
	/// A subclass can reach hostList, so it adds a host already marked as pinged, and no ping has
	/// to be sent.
	/// </summary>
	class MeasuredList : HostScrollList
	{
		public void AddMeasured(HostData host, int ping)
		{
			hostList.Add(new PingableHostData(host) { lastPing = ping, alreadyPinged = true });
		}
	}

	static TextDisplayer Digits(string name)
	{
		TextDisplayer digits = TestStage.Idle<TextDisplayer>(name);
		// Four children, named Text01 to Text04, each with a Renderer and a Button.
		for (int i = 1; i <= 4; i++)
		{
			GameObject slot = new GameObject("Text0" + i);
			slot.transform.parent = digits.transform;
			slot.AddComponent<Renderer>();
			slot.AddComponent<Button>();
		}
		return digits;
	}

	[Fact]
	public void RowShowsItsHostsMeasuredPing()
	{
		Engine.Reset();
		HostEntry row = TestStage.Idle<HostEntry>("Row");
		row.creator = TestStage.Idle<SpriteText>("Creator");
		row.mode = TestStage.Idle<Button>("Mode");
		row.map = TestStage.Idle<Button>("Map");
		row.timeLimit = Digits("Time");
		row.nbKills = Digits("Kills");
		row.nbAI = Digits("AI");
		row.nbConnectedPlayers = Digits("Connected");
		row.nbPlayers = Digits("Players");
		row.ping = Digits("Ping");
		MeasuredList list = TestStage.Idle<MeasuredList>("List");
		list.upButton = TestStage.Idle<ButtonSprite>("Up");
		list.downButton = TestStage.Idle<ButtonSprite>("Down");
		// Both arrows share one sprite.
		list.upButton.packedSprite = list.downButton.packedSprite = TestStage.Idle<PackedSprite>("Arrows");
		list.entryList = new[] { row };
		list.AddMeasured(new HostData { gameName = "Alice   .1.01.05.20.0.1.3.1. 42" }, 42);

		// ShiftList(0) fills the single row from the first host.
		list.ShiftList(0);

		// The creator text keeps its trailing spaces, and the ping shown is the measured 42.
		Assert.Equal("Alice   ", row.creator.Text);
		Assert.Equal("42", row.ping.currentValue);
	}
}

public class AchievementsSlipTests
{
	[Fact]
	public void CarrotHuntWinnerWhoWasKilledIsNotAPeacefulEater()
	{
		Engine.Reset();
		// A new game, with the no-kills win achievement deleted from saved prefs, so only this
		// test can unlock it.
		Achievements.NewGame();
		PlayerPrefs.DeleteKey(Achievements.ACH_WINNOKILLS);
		ActualGame game = TestStage.Idle<ActualGame>("Game");
		game.gameMode = ActualGame.GameMode.CarrotHunt;
		Player winner = TestStage.Idle<Player>("Winner");
		winner.local = true;
		Player bot = TestStage.Idle<Player>("Bot");
		game.playerList.Add(winner);
		game.playerList.Add(bot);
		// The kill recorded here must keep the winner from the no-kills win achievement.
		Achievements.KillAchievements(game, bot, winner);

		Achievements.WinAchievements(game, winner);

		Assert.False(Achievements.AchievementIsUnlocked(Achievements.ACH_WINNOKILLS));
	}
}

public class ActualGameSlipTests
{
	/// <summary>A deathmatch server with one player ahead: no winner is named before play is over.</summary>
	[Theory]
	[InlineData(ActualGame.GamePhase.Warmup, false)]
	[InlineData(ActualGame.GamePhase.Playing, false)]
	[InlineData(ActualGame.GamePhase.LastPlayerAction, true)]
	public void ServerNamesTheWinnerOnlyOncePlayIsOver(ActualGame.GamePhase phase, bool named)
	{
		Engine.Reset();
		HostHarness.FreshDevice();
		ActualGame game = TestStage.Idle<ActualGame>("Game");
		game.isServer = true;
		Player leader = TestStage.Idle<Player>("Leader");
		game.playerList.Add(TestStage.Idle<Player>("Other"));
		game.playerList.Add(leader);
		Deathmatch rules = new Deathmatch(game);
		rules.LoadGame();
		rules.SetTimeParameters(3, 60f);
		game.rules = rules;
		// The leader has 4 points and the other player has none set, so the leader is ahead.
		leader.deathmatchPoints = 4;
		game.phase = phase;

		// Only LastPlayerAction names the leader; Warmup and Playing give null.
		Assert.Same(named ? leader : null, game.GetWinner());
	}
}

public class CellWorldSlipTests
{
	[Theory]
	[InlineData("\n")]
	[InlineData("\r\n")]
	[InlineData("\r")]
	public void LevelLoadsWhateverItsLinesEndWith(string end)
	{
		Engine.Reset();
		// The file name spells out the line ending; for example, "\r\n" gives Levels/sliprn.
		string name = "Levels/slip" + end.Replace("\r", "r").Replace("\n", "n");
		string file = Path.Combine(AppContext.BaseDirectory, "Resources", name + ".txt");
		// Three rows: two with ground at both ends and air between, then a full ground row.
		File.WriteAllText(file, "#  #" + end + "#  #" + end + "####" + end);
		try
		{
			CellWorld world = TestStage.Idle<CellWorld>("World");
			// WorldFromFile is private; it takes the resource name without its extension.
			typeof(CellWorld).GetMethod("WorldFromFile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(world, new object[] { name });

			// Any line ending must give 3 rows. (1, 0) is ground and (1, 2) is air, so row 0 is
			// the file's last line and rows count up from the bottom.
			Assert.Equal(3, world.cellY);
			Assert.Equal(CellWorld.Env.Ground, world.GetEnv(1, 0));
			Assert.Equal(CellWorld.Env.Air, world.GetEnv(1, 2));
		}
		finally { File.Delete(file); }
	}
}

public class MultiStreamerSlipTests
{
	/// <summary>The server's first slot is empty: the client still reads the second slot's player where it is.</summary>
	[Fact]
	public void SlotAfterAnEmptyOneGetsItsOwnPlayersPosition()
	{
		Engine.Reset();
		CellWorld world = TestStage.Idle<CellWorld>("World");
		Player sent = TestStage.Idle<Player>("Sent"), gone = TestStage.Idle<Player>("Gone"), got = TestStage.Idle<Player>("Got");
		sent.world = gone.world = got.world = world;
		sent.deathPosition = new Vector2(20f, 10f); // no rabbit: its position is this
		MultiStreamer server = TestStage.Idle<MultiStreamer>("Server"), client = TestStage.Idle<MultiStreamer>("Client");
		server.Initialize(new Player[] { null, sent }, true);
		// The server's slot 0 is null while the client fills both slots, so a misread would put
		// sent's position on gone instead of got.
		client.Initialize(new Player[] { gone, got }, false);
		BitStream stream = new BitStream { isWriting = true };

		server.OnSerializeNetworkView(stream, new NetworkMessageInfo());
		// Flipping isWriting turns the same stream into a reader for the client, stamped with the
		// current Network.time.
		stream.isWriting = false;
		client.OnSerializeNetworkView(stream, new NetworkMessageInfo { timestamp = Network.time });

		object packet = typeof(Player).GetField("lastPacket", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(got);
		// got's private lastPacket must hold (20, 10), to one decimal.
		Vector3 pos = (Vector3)packet.GetType().GetField("pos").GetValue(packet);
		Assert.Equal(20f, pos.x, 1);
		Assert.Equal(10f, pos.y, 1);
	}
}

public class PlayerSlipTests
{
	/// <summary>A client's packets carry the server's clock (Network.time), not the client's own game time.</summary>
	[Theory]
	[InlineData(-5.0, 0f, true)]    // client started 5 s before the server; a packet just sent is followed
	[InlineData(5.0, -0.5f, false)] // server started 5 s before the client; a packet sent 0.5 s ago is not
	public void ClientFollowsOnlyFreshServerPackets(double clockOffset, float age, bool follows)
	{
		Engine.Reset();
		Engine.Frame();
		Player player = TestStage.Idle<Player>("Remote");
		player.game = TestStage.Idle<ActualGame>("Game");
		player.rabbit = TestStage.Idle<Rabbit>("Rabbit");
		player.rabbit.pos = new Vector2(10f, 5f);
		FieldInfo peer = typeof(Network).GetField("peerType", BindingFlags.NonPublic | BindingFlags.Static);
		try
		{
			// Network's private peer type and clock offset make this process a client whose clock
			// is clockOffset from the server's; the finally block resets Network, so later tests
			// are not clients.
			peer.SetValue(null, Enum.Parse(peer.FieldType, "Client"));
			typeof(Network).GetField("timeOffset", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, clockOffset);
			// The packet moves the rabbit one unit right and is stamped age seconds from
			// Network.time.
			player.ReceiveDataFromServer(new Vector3(11f, 5f, 0f), Vector3.zero, (float)Network.time + age);

			player.Update();

			// The packet counts as followed only if x moved past 10: a fresh packet is followed,
			// one 0.5 s old is not.
			Assert.Equal(follows, player.rabbit.pos.x > 10f);
		}
		finally { typeof(Network).GetMethod("Reset", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null); }
	}
}

public class CellWorldEditorSlipTests
{
	[Fact]
	public void LeavingEditModeTakesThePreviewCursorAway()
	{
		Engine.Reset();
		CellWorldEditor editor = new GameObject("Editor").AddComponent<CellWorldEditor>();
		editor.editModeOn = true;
		editor.cursor = new GameObject("Cursor");
		Input.PressKey(KeyCode.LeftControl);
		// Ctrl+E held for one frame switches edit mode off.
		Input.PressKey(KeyCode.E);
		try { Engine.Frame(); }
		finally { Input.ReleaseKey(KeyCode.LeftControl); Input.ReleaseKey(KeyCode.E); }

		Assert.False(editor.editModeOn);
		// Unity's bool conversion is false for a destroyed or null object, so the cursor must be
		// gone.
		Assert.False(editor.cursor);
	}
}

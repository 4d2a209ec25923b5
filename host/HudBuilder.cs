// The in-game screens of Level01 (shared/game-map.md §2.6): the HUD, the pause menu and the scoreboard, all seen
// by the orthographic HUD camera. They stay outside the "Game" hierarchy, and the parts that read the rules when
// they wake (life bar, deathmatch score) stay inactive until the game turns them on.
using UnityEngine;

static class HudBuilder
{
	static PixelButton Button(string name, Transform parent, Camera cam, float x, float y, params string[] states)
	{
		// Pause and scoreboard buttons are all 6 by 2.5. The states list passes through to
		// Make.Pixel, and animation 0 is started so the first state shows.
		PixelButton b = Make.Pixel<PixelButton>(name, parent, cam, x, y, 6f, 2.5f, states);
		b.packedSprite.PlayAnim(0);
		return b;
	}

	static Transform Label(string name, Transform parent, float x, float y, string text)
	{
		// Only the transform is kept because GameHUD stores these texts as transforms.
		return MenuWidgets.Text(name, parent, x, y, text, false).transform;
	}

	/// <summary>A SpriteText with a renderer, for displays that hide themselves by their renderer.</summary>
	static SpriteText Shown(string name, Transform parent, float x, float y)
	{
		SpriteText t = Make.Text(name, parent, x, y);
		// The Renderer gives the text one that its display can switch off to hide it.
		t.gameObject.AddComponent<Renderer>();
		return t;
	}

	// ---- HUD ----

	public static GameHUD Hud(ActualGame game, Camera hud, Transform gameCamera)
	{
		// The HUD is not cached: each call builds a new hierarchy. Only the indicators and score
		// digits inside it are shared prefabs.
		GameHUD h = Make.Add<GameHUD>("GameHUD");
		Transform t = h.transform;
		h.game = game;
		// The main and left bars sit at the same spot (-24, 13), which the life bar and deathmatch
		// score also use. The right bar is at (12, 13).
		h.mainPlayerCarrotBar = CarrotBar("CarrotBar_Main", t, game, -24f, 13f);
		h.leftPlayerCarrotBar = CarrotBar("CarrotBar_Left", t, game, -24f, 13f);
		h.rightPlayerCarrotBar = CarrotBar("CarrotBar_Right", t, game, 12f, 13f);

		// The trailing false matches the other parts that are built inactive.
		h.lifeBar = Make.Add<LifeBar>("LifeBar", t, -24f, 13f, 0f, false);
		h.lifeBar.game = game;
		// There are five life elements, Life1 to Life5, all at the bar's origin. List index 0 is
		// Life1. Each has the states On, Off, Blink and Hidden.
		for (int i = 1; i <= 5; i++)
			h.lifeBar.elementList.Add(Make.Sprite(Make.Obj("Life" + i, h.lifeBar.transform, 0f, 0f, 0f, false), "On", "Off", "Blink", "Hidden"));

		h.roundBar = Make.Obj("RoundBar", t, 20f, 13f, 0f, false);
		h.roundDisplayer = Make.Text("RoundDisplay", h.roundBar.transform, 0f, 0f, false);

		h.deathmatchScore = Make.Add<DeathmatchScore>("DeathmatchScore", t, -24f, 13f, 0f, false);
		h.deathmatchScore.game = game;
		h.deathmatchScore.totalKills = Make.Text("TotalKills", h.deathmatchScore.transform, -1f, 0f);
		h.deathmatchScore.textDisplayerPrefab = ScoreDigits();

		h.ui_controls_1P_arrows = Make.Obj("Controls_1P_Arrows", t);
		Transform c = h.ui_controls_1P_arrows.transform;
		// The animation state of each control is the part of its name after the last '_', as in
		// "Arrows_Left" giving "Left".
		h.button_1P_arrows_goLeft = Control("Arrows_Left", c, hud, -22f, -12f);
		h.button_1P_arrows_goRight = Control("Arrows_Right", c, hud, -14f, -12f);
		h.button_1P_arrows_move = Make.Sprite(Make.Obj("Arrows_Move", c, -18f, -12f), "Move");
		h.button_1P_arrows_jump = Control("Arrows_Jump", c, hud, 20f, -12f);
		// The group is switched off only after all its children exist, so the recursive call
		// reaches every control in it.
		h.ui_controls_1P_arrows.SetActiveRecursively(false);

		h.ui_controls_1P_joystick = Make.Obj("Controls_1P_Joystick", t);
		c = h.ui_controls_1P_joystick.transform;
		h.button_1P_joystick_move = Make.Sprite(Make.Obj("Joystick_Move", c, -18f, -10f), "Joystick");
		h.button_1P_joystick_jump = Control("Joystick_Jump", c, hud, 20f, -12f);
		h.ui_controls_1P_joystick.SetActiveRecursively(false);

		h.ui_controls_2P_arrows = Make.Obj("Controls_2P_Arrows", t);
		c = h.ui_controls_2P_arrows.transform;
		h.button_2P_arrows_playerLeft_goLeft = Control("Left_Arrows_Left", c, hud, -24f, -12f);
		h.button_2P_arrows_playerLeft_goRight = Control("Left_Arrows_Right", c, hud, -18f, -12f);
		// The 2P layout puts the left player's controls at x -24..-10 and the right player's at x
		// 4..22.
		h.button_2P_arrows_playerLeft_move = Make.Sprite(Make.Obj("Left_Arrows_Move", c, -21f, -12f), "Move");
		h.button_2P_arrows_playerLeft_jump = Control("Left_Arrows_Jump", c, hud, -10f, -12f);
		h.button_2P_arrows_playerRight_goLeft = Control("Right_Arrows_Left", c, hud, 4f, -12f);
		h.button_2P_arrows_playerRight_goRight = Control("Right_Arrows_Right", c, hud, 10f, -12f);
		h.button_2P_arrows_playerRight_move = Make.Sprite(Make.Obj("Right_Arrows_Move", c, 7f, -12f), "Move");
		h.button_2P_arrows_playerRight_jump = Control("Right_Arrows_Jump", c, hud, 22f, -12f);
		h.ui_controls_2P_arrows.SetActiveRecursively(false);

		h.indicator = Make.Add<OffscreenIndicator>("OffscreenIndicator", t);
		h.indicator.game = game;
		h.indicator.gameCamera = gameCamera;
		h.indicator.hudCamera = hud.transform;
		// These indicators go through GamePrefabs.Cached, so every HUD shares the same three
		// prefabs.
		h.indicator.rabbitIndicatorPrefab = Indicator("RabbitIndicator");
		h.indicator.carrotIndicatorPrefab = Indicator("CarrotIndicator");
		h.indicator.carriedCarrotIndicatorPrefab = Indicator("CarriedCarrotIndicator");

		h.timeRemaining = Make.Add<RemainingTimeDisplay>("RemainingTime", t, 0f, 14f, 0f, false);
		h.timeRemaining.display = Shown("RemainingTime_Display", h.timeRemaining.transform, 0f, 0f);
		h.timeRemaining.displayCenter = Shown("RemainingTime_Center", h.timeRemaining.transform, 0f, -10f);
		h.timeRemaining.beepSound = GamePrefabs.Sound("Sound_Beep", h.timeRemaining.transform);
		h.timeRemaining.timesUpSound = GamePrefabs.Sound("Sound_TimesUp", h.timeRemaining.transform);

		// The Animation is added before the sprite, so GetComponent<Animation> returns that
		// component for deathIcon.
		GameObject death = Make.Obj("DeathIcon", t, 0f, 8f, 0f, false);
		death.AddComponent<Animation>();
		Make.Sprite(death, "Death").PlayAnim("Death");
		h.deathIcon = death.GetComponent<Animation>();

		// The big messages all share (0, 4) and overlap one another. The life messages sit at y 2,
		// and "New record!" sits at y 0.
		h.textGetReady = Label("Text_GetReady", t, 0f, 4f, "Get ready...");
		h.textGo = Label("Text_Go", t, 0f, 4f, "Go!");
		h.textP1Wins = Label("Text_P1Wins", t, 0f, 4f, "P1 wins!");
		h.textP2Wins = Label("Text_P2Wins", t, 0f, 4f, "P2 wins!");
		h.textYouWin = Label("Text_YouWin", t, 0f, 4f, "You win!");
		h.textYouLose = Label("Text_YouLose", t, 0f, 4f, "You lose!");
		h.textGameOver = Label("Text_GameOver", t, 0f, 4f, "Game over");
		h.textPerfectRound = Label("Text_PerfectRound", t, 0f, 4f, "Perfect round");
		h.textAddLife = Label("Text_AddLife", t, 0f, 2f, "+1 life");
		h.textMaxLives = Label("Text_MaxLives", t, 0f, 2f, "Max lives");
		h.textWellDone = Label("Text_WellDone", t, 0f, 4f, "Well done");
		h.textNewRecord = Label("Text_NewRecord", t, 0f, 0f, "New record!");
		// The round text comes straight from Make.Text, not Label, because GameHUD stores it as
		// the SpriteText itself.
		h.textRound = Make.Text("Text_Round", t, 0f, 4f, false);
		return h;
	}

	/// <summary>An on-screen control: drawn and animated by the input, never touched itself (the input's regions
	/// take the touches).</summary>
	static PixelButton Control(string name, Transform parent, Camera cam, float x, float y)
	{
		// If the name has no '_', LastIndexOf returns -1 and the whole name becomes the state. For
		// example, "Left_Arrows_Jump" yields "Jump". Controls are 5 by 5, unlike the 6 by 2.5 menu
		// buttons.
		PixelButton b = Make.Pixel<PixelButton>(name, parent, cam, x, y, 5f, 5f, name.Substring(name.LastIndexOf('_') + 1));
		b.packedSprite.PlayAnim(0);
		b.buttonEnabled = false;
		return b;
	}

	static CarrotBar CarrotBar(string name, Transform parent, ActualGame game, float x, float y)
	{
		// Bars are not cached, one set per HUD, and are built inactive.
		CarrotBar bar = Make.Add<CarrotBar>(name, parent, x, y, 0f, false);
		bar.game = game;
		for (int i = 1; i <= 5; i++)
		{
			// Each bar has five carrot slots, Carrot1 to Carrot5, all at the bar's origin with
			// states On and Off.
			PackedSprite s = Make.Sprite(Make.Obj("Carrot" + i, bar.transform, 0f, 0f, 0f, false), "On", "Off");
			// Every slot is set to "Off" at build, so a new bar shows no carrots.
			s.PlayAnim("Off");
			bar.elementList.Add(s);
		}
		return bar;
	}

	static GameObject Indicator(string name)
	{
		return GamePrefabs.Cached(name, () =>
		{
			GameObject go = Make.Obj(name);
			// The sprite's one state bears the prefab's own name, and PlayAnim(0) starts it. Its
			// size is fixed at 1.5 by 1.5.
			PackedSprite s = Make.Sprite(go, name);
			s.PlayAnim(0);
			s.width = 1.5f;
			s.height = 1.5f;
			return go;
		});
	}

	/// <summary>One player's score on the deathmatch strip: four pixel digits.</summary>
	static PixelTextDisplayer ScoreDigits()
	{
		return GamePrefabs.Cached("ScoreDigits", () =>
		{
			PixelTextDisplayer d = Make.Add<PixelTextDisplayer>("ScoreDigits");
			// The slot count must match the four Text0N children built below. They are 2 units
			// apart, at x 0, 2, 4 and 6.
			d.nbSlots = 4;
			for (int i = 1; i <= 4; i++)
				Make.Sprite(Make.Obj("Text0" + i, d.transform, 2f * (i - 1), 0f),
					"zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine",
					"space", "apostrophe", "plus", "minus", "slash", "colon");
			return d;
		});
	}

	// ---- pause menu ----

	/// <summary>The pause menu slides between y = -35 (hidden, below the screen) and -14; its pause button lives
	/// outside it, because the menu hides itself.</summary>
	public static PauseMenu Pause(ActualGame game, Camera hud)
	{
		// The null parent keeps the menu at the root, and it is built at its hidden position y
		// -35.
		PauseMenu p = Make.Add<PauseMenu>("PauseMenu", null, 0f, -35f);
		Transform t = p.transform;
		p.game = game;
		// Button y values are local. Resume at 16 shows at y 2 when the menu sits at -14 and at
		// -19 when hidden. The rows at 12, 8 and 4 follow the same shift.
		p.resumeButton = Button("Pause_Resume", t, hud, 0f, 16f, "Resume");
		p.restartButton = Button("Pause_Restart", t, hud, -12f, 12f, "Restart");
		p.backToMenuButton = Button("Pause_BackToMenu", t, hud, 12f, 12f, "BackToMenu");
		p.helpButton = Button("Pause_Help", t, hud, -12f, 8f, "Help");
		p.showScoreButton = Button("Pause_Scores", t, hud, 12f, 8f, "Scores");
		// Both tick boxes take the states Off then On, in that order.
		p.toggleMusicButton = Make.Pixel<PixelTickBox>("Pause_Music", t, hud, -12f, 4f, 6f, 2.5f, "Off", "On");
		p.toggleFxButton = Make.Pixel<PixelTickBox>("Pause_FX", t, hud, -4f, 4f, 6f, 2.5f, "Off", "On");
		p.controlsButton = Make.Add<RotateButtonPixel>("Pause_Controls", t, 12f, 4f);
		Transform c = p.controlsButton.transform;
		// The rotate button's own sprite holds the Joystick and Arrows states. Its left and right
		// arrows sit 5 units either side, and the display between them has no states.
		p.controlsButton.packedSprite = Make.Sprite(p.controlsButton.gameObject, "Joystick", "Arrows");
		p.controlsButton.leftButton = Make.Pixel<PixelButton>("Pause_Controls_Left", c, hud, -5f, 0f, 2.5f, 2.5f, "Left");
		p.controlsButton.rightButton = Make.Pixel<PixelButton>("Pause_Controls_Right", c, hud, 5f, 0f, 2.5f, 2.5f, "Right");
		p.controlsButton.display = Make.Pixel<PixelButton>("Pause_Controls_Display", c, hud, 0f, 0f, 6f, 2.5f);
		p.ipText = Make.Text("Pause_IP", t, 0f, 19f);
		p.pauseButton = Make.Pixel<PixelButton>("PauseButton", null, hud, 24f, 14f, 3f, 3f, "Pause");
		p.pauseButton.packedSprite.PlayAnim("Pause");
		return p;
	}

	// ---- scoreboard ----

	public static ScoreBoard Scores(ActualGame game, Camera hud)
	{
		ScoreBoard s = Make.Add<ScoreBoard>("ScoreBoard");
		Transform t = s.transform;
		s.game = game;
		// Deathmatch and carrot-hunt use the same Board layout and differ only by the carrots
		// column.
		s.scoreBoard_Deathmatch = Board("ScoreBoard_Deathmatch", t, false);
		s.scoreBoard_CarrotHunt = Board("ScoreBoard_CarrotHunt", t, true);
		s.scoreBoard_Survival = SurvivalBoard(t);
		s.ipText = Make.Text("ScoreBoard_IP", t, 0f, 12f, false);
		// Start alone has a second state, Waiting. The five buttons run along y -12 from x -16 to
		// 16, 8 units apart.
		s.startButton = Button("ScoreBoard_Start", t, hud, -16f, -12f, "Start", "Waiting");
		s.playAgainButton = Button("ScoreBoard_PlayAgain", t, hud, -8f, -12f, "PlayAgain");
		s.resumeButton = Button("ScoreBoard_Resume", t, hud, 0f, -12f, "Resume");
		s.backToPauseButton = Button("ScoreBoard_BackToPause", t, hud, 8f, -12f, "BackToPause");
		s.leaveGameButton = Button("ScoreBoard_Leave", t, hud, 16f, -12f, "Leave");
		return s;
	}

	/// <summary>The deathmatch or carrot-hunt board: six rows of name, icons, star and numbers.</summary>
	static GameObject Board(string name, Transform parent, bool carrots)
	{
		// Boards are built inactive. The ScoreBoard shows the one for the current mode.
		GameObject board = Make.Obj(name, parent, 0f, 0f, 0f, false);
		for (int i = 1; i <= 6; i++)
		{
			// Rows run downward from y 7 (player 1) to y -8 (player 6), 3 units apart.
			Transform row = Make.Obj("ScoreBoard_Player" + i, board.transform, -20f, 10f - 3f * i).transform;
			string p = "ScoreBoard_P" + i;
			Make.Obj(p + "_Icon", row).AddComponent<Renderer>();
			Make.Obj(p + "_IconMini", row).AddComponent<Renderer>();
			Make.Text(p + "_Name", row, 3f, 0f);
			// The columns are name at 3, star at 14, games won at 18, carrots at 24, kills at 30
			// and deaths at 36. The deathmatch board leaves x 24 empty.
			Make.Sprite(Make.Obj(p + "_Star", row, 14f, 0f), "Star").PlayAnim(0);
			MenuWidgets.Digits(p + "_GamesWon", row, 18f, 0f, 2);
			if (carrots) MenuWidgets.Digits(p + "_Carrots", row, 24f, 0f, 2);
			MenuWidgets.Digits(p + "_Kills", row, 30f, 0f, 2);
			MenuWidgets.Digits(p + "_Deaths", row, 36f, 0f, 2);
		}
		return board;
	}

	static GameObject SurvivalBoard(Transform parent)
	{
		// The survival board holds only two player rows, at y 7 and 4, with kills at 24 and deaths
		// at 30.
		GameObject board = Make.Obj("ScoreBoard_Survival", parent, 0f, 0f, 0f, false);
		Transform t = board.transform;
		for (int i = 1; i <= 2; i++)
		{
			Transform row = Make.Obj("ScoreBoard_Player" + i, t, -20f, 10f - 3f * i).transform;
			Make.Obj("ScoreBoard_P" + i + "_Icon", row).AddComponent<Renderer>();
			MenuWidgets.Digits("ScoreBoard_P" + i + "_Kills", row, 24f, 0f, 2);
			MenuWidgets.Digits("ScoreBoard_P" + i + "_Deaths", row, 30f, 0f, 2);
		}
		// Round and Rounds share one spot at (-10, 0).
		Make.Text("ScoreBoard_Round", t, -10f, 0f);
		Make.Text("ScoreBoard_Rounds", t, -10f, 0f);
		Make.Text("ScoreBoard_Time", t, 0f, 0f);
		Make.Sprite(Make.Obj("ScoreBoard_Time_Icon", t, -3f, 0f), "Time").PlayAnim(0);
		Make.Text("ScoreBoard_Record", t, 10f, 0f);
		return board;
	}
}

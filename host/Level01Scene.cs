// The "Level01" scene (shared/game-map.md §2.6), loaded additively over the menu: "Game" with ActualGame and its
// inspector fields, the perspective "Main Camera", the HUD camera, the HUD, pause menu and scoreboard
// (HudBuilder), the overlay, the music, the menu destroyer, the ping display and the level editor.
// Names that MenuSceneDestroyer removes ("Hud Camera", "MainMusic", "CellWorld", ...) are not used here.
using System.Collections.Generic;
using UnityEngine;

static class Level01Scene
{
	public static void Build()
	{
		GameObject gameObject = Make.Obj("Game");
		ActualGame game = gameObject.AddComponent<ActualGame>();
		Transform g = gameObject.transform;

		Camera main = Make.Add<Camera>("Main Camera", null, 0f, 0f, -30f);
		main.fov = 60f;
		game.playerCamera = main.gameObject.AddComponent<GameCameraScript>();
		game.hudCamera = Make.OrthoCamera("Game Hud Camera", 16f);
		Make.Add<AudioListenerLocator>("AudioListener");

		game.hud = HudBuilder.Hud(game, game.hudCamera, main.transform);
		game.pauseMenu = HudBuilder.Pause(game, game.hudCamera);
		game.scoreBoard = HudBuilder.Scores(game, game.hudCamera);

		ScreenOverlay overlay = Make.Add<ScreenOverlay>("ScreenOverlay");
		overlay.game = game;
		overlay.blackOverlayObject = Make.Obj("BlackOverlay", overlay.transform);
		overlay.blackOverlayObject.AddComponent<Renderer>();
		overlay.scoreBoardOverlayObject = Make.Obj("ScoreBoardOverlay", overlay.transform);
		overlay.scoreBoardOverlayObject.AddComponent<Renderer>();
		game.screenOverlay = overlay;

		MainMusic music = Make.Add<MainMusic>("GameMusic");
		music.game = game;
		music.musicTheme = music.gameObject.AddComponent<AudioSource>();
		music.musicTheme.clip = new AudioClip { name = "GameTheme" };

		Make.Add<MenuSceneDestroyer>("MenuSceneDestroyer");
		MenuWidgets.Digits<PingDisplayer>("PingDisplayer", null, 22f, -15f, 4);
		CellWorldEditor editor = Make.Add<CellWorldEditor>("CellWorldEditor");
		editor.cursor = Make.Obj("EditorCursor", editor.transform, 0f, 0f, 0f, false);

		game.playerPrefab = GamePrefabs.PlayerPrefab();
		game.playerAIPrefab = GamePrefabs.PlayerAIPrefab();
		game.rabbitPrefab = GamePrefabs.RabbitPrefab();
		game.springWorldPrefab = GamePrefabs.Spring();
		game.summerWorldPrefab = GamePrefabs.Summer();
		game.fallWorldPrefab = GamePrefabs.Fall();
		game.winterWorldPrefab = GamePrefabs.Winter();

		// One player: arrows along the bottom (move on the left, jump on the right), or a joystick.
		game.input_1P_arrowsLeft = GamePrefabs.Arrows("Input_1P_ArrowsLeft", 0f, 0.4f, 0.6f, 0.4f, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow);
		game.input_1P_arrowsRight = GamePrefabs.Arrows("Input_1P_ArrowsRight", 0.6f, 0.4f, 0f, 0.4f, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow);
		game.input_1P_joystick = GamePrefabs.Joystick("Input_1P_Joystick", 0f, 0.5f, 0.5f, 0.5f);
		game.input_1P_keyboard = GamePrefabs.Keyboard("Input_1P_Keyboard", KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow);
		// Two players on one device: the left half and the right half of the screen, or A/D/W and the arrows.
		game.input_2P_arrowsLeft_playerLeft = GamePrefabs.Arrows("Input_2P_Arrows_Left", 0f, 0.25f, 0.25f, 0.2f, KeyCode.A, KeyCode.D, KeyCode.W);
		game.input_2P_arrowsLeft_playerRight = GamePrefabs.Arrows("Input_2P_Arrows_Right", 0.55f, 0.25f, 0.8f, 0.2f, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow);
		game.input_2P_joystick_playerLeft = GamePrefabs.Joystick("Input_2P_Joystick_Left", 0f, 0.25f, 0.25f, 0.2f);
		game.input_2P_joystick_playerRight = GamePrefabs.Joystick("Input_2P_Joystick_Right", 0.55f, 0.25f, 0.8f, 0.2f);
		game.input_2P_keyboard_playerLeft = GamePrefabs.Keyboard("Input_2P_Keyboard_Left", KeyCode.A, KeyCode.D, KeyCode.W);
		game.input_2P_keyboard_playerRight = GamePrefabs.Keyboard("Input_2P_Keyboard_Right", KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow);
		game.input_network = GamePrefabs.Network();
		game.playerInputNone = GamePrefabs.None();

		Color[] colors = { new Color(0.2f, 0.4f, 1f), new Color(1f, 0.2f, 0.2f), new Color(0.2f, 0.8f, 0.2f),
			new Color(1f, 0.85f, 0.1f), new Color(0.8f, 0.3f, 0.9f), new Color(1f, 0.55f, 0.1f) };
		game.colorMultiplayer = new List<Color>(colors);
		game.colorUI = new List<Color>(colors);
		game.colorSurvival = new List<Color> { new Color(0.6f, 0.6f, 0.6f), new Color(0.45f, 0.35f, 0.3f), new Color(0.3f, 0.3f, 0.3f), new Color(0.15f, 0.1f, 0.1f) };
		game.ambientSoundGameObject = new List<GameObject>();

		game.audioStartGame = GamePrefabs.Sound("Sound_StartGame", g);
		game.audioWinGame = GamePrefabs.Sound("Sound_WinGame", g);
		game.audioLoseGame = GamePrefabs.Sound("Sound_LoseGame", g);
		game.audioPerfectRound = GamePrefabs.Sound("Sound_PerfectRound", g);
	}
}

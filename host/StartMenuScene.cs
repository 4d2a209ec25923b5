// The "StartMenu" scene (shared/game-map.md §2.4): the menu with its inspector fields, its perspective camera
// and the HUD camera, the overlay, the first-time choice, notifications, the quit dialog, the credits, help
// pages, music, and the prefabs it instantiates (panels, world, menu players and rabbits). Names that
// MenuSceneDestroyer removes, or that the scripts find, are the scripts' own.
using UnityEngine;
using W = MenuWidgets;

static class StartMenuScene
{
	/// <summary>The menu world's level, a Resources text file.</summary>
	public const string MenuLevel = "Levels/menu";

	static PlayerAIMenu player;
	static InputAbstraction inputNone;

	public static void Build()
	{
		// Built first, so that each frame the menu reads its touches before the buttons drawn over it.
		StartMenu menu = Make.Add<StartMenu>("StartMenu");
		Transform root = menu.transform;

		// The menu camera looks along +z at the panel strip; panel n is centred at x = 22*(n+0.5).
		Camera cam = Make.Add<Camera>("MenuMainCamera", null, 33f, 7.5f, -27f);
		cam.fov = 33.4f;
		MenuCameraScript camScript = cam.gameObject.AddComponent<MenuCameraScript>();
		camScript.menu = menu;
		menu.cam = cam.transform;

		// The menu's pixel buttons measure themselves against this camera, centred on the origin.
		Camera hud = Make.OrthoCamera("Hud Camera");

		// In front of the menu camera, so it goes with it.
		MenuScreenOverlay overlay = Make.Add<MenuScreenOverlay>("MenuScreenOverlay", cam.transform, 0f, 0f, 1f);
		overlay.menu = menu;
		overlay.blackOverlayObject = Make.Obj("BlackOverlay", overlay.transform);
		overlay.blackOverlayObject.AddComponent<Renderer>();

		FirstChoice(menu, hud);
		menu.notificationDisplayer = Notifications(hud);
		menu.quitYesNo = Quit(hud.transform);
		Credits(camScript);

		menu.uiManager = Make.Add<UIManager>("UIManager");
		menu.musicGameObject = Make.Add<AudioSource>("MainMusic", null, 0f, 0f, 0f, false);
		menu.musicGameObject.clip = new AudioClip { name = "MainTheme" };
		menu.clickSound = Make.Add<AudioSource>("ClickSound", root);

		menu.helpPageMode = Scenes.HelpPage("HelpPage_Mode", hud.transform, "Deathmatch, Carrot Hunt or Survival: choose how to play");
		menu.helpPageCustom = Scenes.HelpPage("HelpPage_Custom", hud.transform, "Set up your own game: bots, guests, time and kills");
		menu.helpPageJoin = Scenes.HelpPage("HelpPage_Join", hud.transform, "Pick a game in the list and join it");
		menu.helpPageBack = Scenes.HelpPage("HelpPage_MenuBack", hud.transform, "Touch the screen to go back");

		menu.playerInputNone = InputNone();
		menu.playerMenuPrefab = Player();
		menu.rabbitMenuPrefab = Rabbit();
		menu.rabbitMenuCount = 25;
		menu.worldMenuPrefab = World();
		MenuPanels.Wire(menu);
	}

	static void FirstChoice(StartMenu menu, Camera hud)
	{
		FirstTimeChooser chooser = Make.Add<FirstTimeChooser>("FirstChoice");
		Transform t = chooser.transform;
		chooser.menu = menu;
		W.Text("FirstChoice_Question", t, 0f, 2f, "Cute or bloody: how do you like your rabbits?");
		chooser.cuteButton = Make.Pixel<PixelButton>("Button_Cute", t, hud, -3f, -1f, 4f, 2f);
		W.Label(chooser.cuteButton.gameObject, "Cute");
		chooser.bloodyButton = Make.Pixel<PixelButton>("Button_Bloody", t, hud, 3f, -1f, 4f, 2f);
		W.Label(chooser.bloodyButton.gameObject, "Bloody");
		chooser.cuteSound = Make.Add<AudioSource>("CuteSound", t);
		chooser.bloodySound = Make.Add<AudioSource>("BloodySound", t);
	}

	static NotificationDisplayer Notifications(Camera hud)
	{
		NotificationDisplayer n = Make.Add<NotificationDisplayer>("NotificationDisplayer");
		GameObject display = Make.Obj("Notification", n.transform);
		Transform t = display.transform;
		n.displayOnOff = display;
		n.line1 = Make.Text("Notification_Line1", t, 0f, 2f);
		n.line2 = Make.Text("Notification_Line2", t, 0f, 1f);
		n.line3 = Make.Text("Notification_Line3", t, 0f, 0f);
		n.OKButton = Make.Pixel<PixelButton>("Button_Notification_OK", t, hud, -4.5f, -3f, 3f, 1.2f);
		W.Label(n.OKButton.gameObject, "OK");
		n.URLButton = Make.Pixel<PixelButton>("Button_Notification_URL", t, hud, 0f, -3f, 3f, 1.2f);
		W.Label(n.URLButton.gameObject, "More...");
		n.NotNowButton = Make.Pixel<PixelButton>("Button_Notification_NotNow", t, hud, 4.5f, -3f, 3f, 1.2f);
		W.Label(n.NotNowButton.gameObject, "Not now");
		W.Hidden(display);
		return n;
	}

	/// <summary>The quit dialog, drawn by the HUD camera (and gone with it when a game loads).</summary>
	static QuitYesNo Quit(Transform hud)
	{
		QuitYesNo q = Make.Add<QuitYesNo>("QuitYesNo", hud);
		Camera cam = hud.GetComponent<Camera>();
		Transform t = q.transform;
		W.Text("Quit_Question", t, 0f, 1f, "Quit the game?");
		q.YesButton = Make.Pixel<PixelButton>("Button_Quit_Yes", t, cam, -3f, -2f, 3f, 1.2f);
		W.Label(q.YesButton.gameObject, "Yes");
		q.NoButton = Make.Pixel<PixelButton>("Button_Quit_No", t, cam, 3f, -2f, 3f, 1.2f);
		W.Label(q.NoButton.gameObject, "No");
		q.displayOnOff = q.gameObject;
		W.Hidden(q.gameObject);
		return q;
	}

	/// <summary>Above the main panel: the splash the camera climbs to, and the credits that then roll down.</summary>
	static void Credits(MenuCameraScript camScript)
	{
		GameObject splash = Make.Obj("CreditsSplash", null, 33f, 28f);
		splash.transform.localScale = new Vector3(22f, 8f, 1f);
		camScript.creditsSplash = splash.transform;
		SpriteText credits = W.Text("Credits", null, 33f, 20f,
			"Credits: game, code, art and sounds by the makers. Their site: the link below. Thanks for playing!", false);
		camScript.creditsTransform = credits.transform;
		// Looked up by name in StartMenu.Awake, so it is active from the start, out of the menu's view.
		W.Box("Button_Credits_AlleNia", null, 30f, 24f, 6f, 1.5f);
	}

	// ---- prefabs, built once ----

	static InputAbstraction InputNone()
	{
		if (inputNone) return inputNone;
		return inputNone = Make.Prefab(Make.Add<InputAbstraction>("PlayerInputNone"));
	}

	static Player Player()
	{
		if (player) return player;
		return player = Make.Prefab(Make.Add<PlayerAIMenu>("PlayerMenu"));
	}

	/// <summary>A menu rabbit: a rabbit with the InputRegion that its touch test fills in.</summary>
	static Rabbit Rabbit()
	{
		return GamePrefabs.Cached("RabbitMenu", () =>
		{
			Rabbit r = GamePrefabs.NewRabbit();
			r.gameObject.AddComponent<InputRegion>();
			return r;
		});
	}

	/// <summary>The menu world: the level file behind the panels, drawn by "World_Menu_Beautiful".</summary>
	static CellWorld World() { return GamePrefabs.World("World_Menu", MenuLevel, Color.black); }
}

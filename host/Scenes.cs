// The scene builders: each creates the objects, components and inspector fields that a scene of the game
// holds (shared/game-map.md §2), with blank art. Persistent objects are made once, by the first scene built.
using System.Collections.Generic;
using UnityEngine;

static class Scenes
{
	/// <summary>The first scene of the build, the beta-version gate.</summary>
	public const string First = "VersionCheck";

	public static void Register()
	{
		Engine.RegisterScene(First, () => { Persistent(); VersionCheck(); });
		Engine.RegisterScene("SplashScreen", () => { Persistent(); Splash(); });
		Engine.RegisterScene("StartMenu", () => { Persistent(); StartMenuScene.Build(); });
		Engine.RegisterScene("Upgrade", UpgradeScene.Build);
		Engine.RegisterScene("Level01", Level01Scene.Build);
	}

	static void VersionCheck()
	{
		VersionVerificator v = Make.Add<VersionVerificator>("VersionVerificator");
		v.betaVersionExpired = MenuWidgets.Text("BetaVersionExpired", null, 0f, 1f, "This beta version has expired", false).gameObject;
		v.visitWebsite = MenuWidgets.Text("VisitWebsite", null, 0f, -1f, "Please visit our website", false).gameObject;
		v.pleaseWait = MenuWidgets.Text("PleaseWait", null, 0f, 0f, "Please wait...").gameObject;
	}

	static void Splash()
	{
		SplashScreen s = Make.Add<SplashScreen>("SplashScreen");
		s.splash1_33333 = Splash("Splash_1.33");
		s.splash1_5 = Splash("Splash_1.5");
		s.splash1_66666 = Splash("Splash_1.67");
	}

	static GameObject Splash(string name)
	{
		GameObject go = Make.Obj(name, null, 0f, 0f, 0f, false);
		Make.Sprite(go, "Splash").PlayAnim("Splash");
		return go;
	}

	/// <summary>Connection, the master-server manager, the connection tester, the ad, billing and
	/// achievement services: they live on across scenes (§2.3).</summary>
	static void Persistent()
	{
		if (Connection.GetConnection()) return;

		Connection c = Make.Add<Connection>("Connection");
		Transform ct = c.transform;
		c.helpPage_CarrotHunt = HelpPage("HelpPage_CarrotHunt", ct, "Carrot Hunt: grab the carrots and keep them");
		c.helpPage_Deathmatch = HelpPage("HelpPage_Deathmatch", ct, "Deathmatch: jump on the other rabbits");
		c.helpPage_Survival = HelpPage("HelpPage_Survival", ct, "Survival: stay alive round after round");
		c.helpPage_Teleport = HelpPage("HelpPage_Teleport", ct, "Teleports take you across the map");
		c.helpPage_Back = HelpPage("HelpPage_Back", ct, "Touch to go back");
		c.connectingMessage = HelpPage("ConnectingMessage", ct, "Connecting...");
		c.loadingMessage = HelpPage("LoadingMessage", ct, "Loading...");
		c.joinLeaveMessages = new List<SpriteText>();
		for (int i = 0; i < 6; i++) c.joinLeaveMessages.Add(Make.Text("JoinLeaveMessage" + i, ct, -7f, 4.5f - 0.5f * i));
		c.masterServerManager = Make.Add<MasterServerManager>("MasterServerManager");
		c.messengerPrefab = NetworkPrefabs.Messenger();

		// ConnectionTester keeps no DontDestroyOnLoad of its own; its object lives on like the others here.
		Object.DontDestroyOnLoad(Make.Add<ConnectionTester>("ConnectionTester").gameObject);

		GameObject services = Make.Obj("Services");
		MyTapjoy tapjoy = services.AddComponent<MyTapjoy>();
		tapjoy.ourOwnAd = Make.Obj("OurOwnAd", services.transform, 0f, -4.5f, 0f, false);
		Make.Sprite(tapjoy.ourOwnAd, "Ad").PlayAnim("Ad");
		services.AddComponent<MyInAppPurchase>();
		services.AddComponent<OpenFeintIF>();
		Object.DontDestroyOnLoad(services);

		Achievements a = Make.Add<Achievements>("Achievements");
		a.hudDisplayer1 = Make.Text("AchievementBanner1", a.transform, 0f, 3.5f);
		a.hudDisplayer2 = Make.Text("AchievementBanner2", a.transform, 0f, 3f);
		a.hudFX1 = Make.Add<ParticleEmitter>("AchievementFX1", a.transform);
		a.hudFX2 = Make.Add<ParticleEmitter>("AchievementFX2", a.transform);
		a.achievementSound = Make.Add<AudioSource>("AchievementSound", a.transform);
	}

	/// <summary>A help page or message: a text, hidden until the game shows it.</summary>
	public static GameObject HelpPage(string name, Transform parent, string text)
	{
		return MenuWidgets.Text(name, parent, 0f, 0f, text, false).gameObject;
	}
}

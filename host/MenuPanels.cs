// The start menu's panel and banner prefabs (shared/game-map.md §2.4). MenuPanel.Initialize matches each prefab
// by its name and finds its buttons by their names. A panel spans x 0..22, y 0..16 in its own space; the menu
// camera looks at its middle and sees x -2.5..24.5, so buttons keep to x 2.6..19.4, out of sight from the next
// panels. Banners keep to the strip y 13.8..15.4; the strip under y 2.5 is left to the screens drawn over the
// menu (upgrade, notification, quit).
using UnityEngine;
using W = MenuWidgets;

static class MenuPanels
{
	/// <summary>
	/// Built prefabs are kept in these fields, not in GamePrefabs' table, so Wire builds each one
	/// once across many menus.
	/// </summary>
	static MenuPanel main, options, mode, custom, map, summary, online;
	static MenuPanel bannerCreate, bannerCustom, bannerProfile, bannerJoin;

	/// <summary>Sets the panel and banner prefabs of a start menu; each is built once.</summary>
	public static void Wire(StartMenu menu)
	{
		// The Unity truth test is false for a destroyed object, so a destroyed panel is rebuilt
		// through the assignment expression and stored again.
		menu.mainPanelPrefab = main ? main : (main = Main());
		menu.optionsPanelPrefab = options ? options : (options = Options());
		menu.modePanelPrefab = mode ? mode : (mode = Mode());
		menu.customPanelPrefab = custom ? custom : (custom = Custom());
		menu.mapPanelPrefab = map ? map : (map = Map());
		menu.summaryPanelPrefab = summary ? summary : (summary = Summary());
		menu.onlinePanelPrefab = online ? online : (online = Online());
		// The Menu key adds the options panel to any layout from the main panel: each banner has its icon.
		menu.bannerCreate = bannerCreate ? bannerCreate : (bannerCreate = Banner("BannerCreate", "Main", "Mode", "Map", "Summary", "Options"));
		menu.bannerCustom = bannerCustom ? bannerCustom : (bannerCustom = Banner("BannerCustom", "Main", "Mode", "Custom", "Map", "Summary", "Options"));
		menu.bannerProfile = bannerProfile ? bannerProfile : (bannerProfile = Banner("BannerProfile", "Main", "Options"));
		menu.bannerJoin = bannerJoin ? bannerJoin : (bannerJoin = Banner("BannerJoin", "Main", "Online", "Options"));
		// bannerCustomAfterJoin stays empty: nothing asks for its layout.
	}

	static MenuPanel Panel(string name)
	{
		// This returns a plain panel. Each builder adds its children first and only then passes it
		// to Make.Prefab.
		return Make.Add<MenuPanel>(name);
	}

	static MenuPanel Main()
	{
		MenuPanel p = Panel("MainPanel");
		Transform t = p.transform;
		W.Sprite("Button_Main_CreateGame", t, 6.5f, 9.5f, 7f, 3f, "Create game");
		W.Sprite("Button_Main_JoinGame", t, 15.5f, 9.5f, 7f, 3f, "Join game", "Connected", "NotConnected");
		W.Sprite("Button_Main_Profile", t, 5.5f, 5f, 5f, 2f, "Profile");
		W.Sprite("Button_Main_Credits", t, 11f, 5f, 5f, 2f, "Credits");
		W.Sprite("Button_Main_OpenFeint", t, 16.5f, 5f, 5f, 2f, "OpenFeint");
		// The Upgrade button is a child of the "Lite version" text at local x 7, panel x 15, so it
		// travels with that label.
		GameObject locked = W.Text("Top_Locked", t, 8f, 13.8f, "Lite version").gameObject;
		W.Sprite("Button_Main_Upgrade", locked.transform, 7f, 0f, 5f, 1.6f, "Upgrade");
		W.Text("Top_Unlocked", t, 11f, 13.8f, "Full version");
		return Make.Prefab(p);
	}

	static MenuPanel Options()
	{
		MenuPanel p = Panel("OptionsPanel");
		Transform t = p.transform;
		W.TickBox("Button_Options_MusicOnOff", t, 4f, 11f, "Music");
		W.TickBox("Button_Options_FXSoundOnOff", t, 9.5f, 11f, "Sound");
		W.TickBox("Button_Options_Gore", t, 15f, 11f, "Gore");
		W.Text("Label_Name", t, 4f, 7.5f, "Name");
		UITextField field = Make.Add<UITextField>("TextField_Name", t, 11f, 7.5f);
		// InputName is given the text field on its own object.
		field.gameObject.AddComponent<InputName>().textField = field;
		W.Rotate("Button_Options_Controls", t, 10f, 5f, "Controls", "Joystick", "Arrows");
		W.Sprite("Button_Options_Validate", t, 17.5f, 5f, 3f, 1.6f, "OK");
		return Make.Prefab(p);
	}

	static MenuPanel Mode()
	{
		MenuPanel p = Panel("ModePanel");
		Transform t = p.transform;
		W.Sprite("Button_Mode_DeathMatch", t, 5.5f, 9f, 5f, 3f, "Deathmatch");
		W.Sprite("Button_Mode_CarrotHunt", t, 11f, 9f, 5f, 3f, "Carrot Hunt");
		W.Sprite("Button_Mode_Survival", t, 16.5f, 9f, 5f, 3f, "Survival");
		W.Sprite("Button_Mode_Custom", t, 11f, 4.5f, 5f, 2f, "Custom");
		// The same "?" Button_Info sits at (18.8, 13) on the mode, custom and online panels.
		W.Sprite("Button_Info", t, 18.8f, 13f, 1.2f, 1.2f, "?");
		return Make.Prefab(p);
	}

	static MenuPanel Custom()
	{
		MenuPanel p = Panel("CustomPanel");
		Transform t = p.transform;
		W.Box("Button_Custom_Deathmatch", t, 3f, 10.5f, 4.5f, 1.8f, "Deathmatch");
		W.Box("Button_Custom_CarrotHunt", t, 8.5f, 10.5f, 4.5f, 1.8f, "Carrot Hunt");
		W.Box("Button_Custom_Survival", t, 14f, 10.5f, 4.5f, 1.8f, "Survival");
		W.Sprite("Button_Info", t, 18.8f, 13f, 1.2f, 1.2f, "?");
		W.Numerical("NumericalButton_Custom_NbKills", t, 5.5f, 8.2f, "Kills", 2);
		W.Numerical("NumericalButton_Custom_Duration", t, 11f, 8.2f, "Minutes", 3);
		W.Numerical("NumericalButton_Custom_NbAIPlayers", t, 16.5f, 8.2f, "Bots", 2);
		W.Numerical("NumericalButton_Custom_NbGuestPlayers", t, 5.5f, 5.9f, "Guests", 2);
		W.Numerical("NumericalButton_Custom_NbLocalPlayers", t, 11f, 5.9f, "Local players", 2);
		W.Rotate("Button_Custom_Difficulty", t, 16.5f, 5.9f, "Bot level", "Easy", "Medium", "Hard");
		W.TickBox("Button_Custom_PublicOnOff", t, 5.5f, 3.6f, "Public");
		W.Sprite("Button_Custom_Upgrade", t, 11f, 3.6f, 5f, 1.6f, "Upgrade");
		W.Sprite("Button_Custom_Validate", t, 16.5f, 3.6f, 4f, 1.6f, "OK");
		return Make.Prefab(p);
	}

	static MenuPanel Map()
	{
		MenuPanel p = Panel("MapPanel");
		Transform t = p.transform;
		// The four maps form a 2 by 2 grid: spring and summer on top, fall and winter below, each
		// with On and Off states.
		W.Sprite("Button_Map_Spring", t, 6f, 9.5f, 6f, 3.5f, "Spring Valley", "On", "Off");
		W.Sprite("Button_Map_Summer", t, 16f, 9.5f, 6f, 3.5f, "Summer Valley", "On", "Off");
		W.Sprite("Button_Map_Fall", t, 6f, 4.5f, 6f, 3.5f, "Fall Valley", "On", "Off");
		W.Sprite("Button_Map_Winter", t, 16f, 4.5f, 6f, 3.5f, "Winter Valley", "On", "Off");
		return Make.Prefab(p);
	}

	static MenuPanel Summary()
	{
		MenuPanel p = Panel("SummaryPanel");
		Transform t = p.transform;
		W.Box("Summary_Mode", t, 3f, 10.5f, 4f, 2f);
		// The map sprite's states follow the season order Spring, Summer, Fall, Winter.
		Make.Sprite(Make.Obj("Summary_Map", t, 9f, 11.5f), "Spring", "Summer", "Fall", "Winter");
		Make.Sprite(Make.Obj("Summary_Tickbox_Public", t, 15f, 11.5f), "On", "Off");
		W.Text("Summary_Public", t, 17.5f, 11.5f, "Public");
		// The "Icon" objects here are text labels. Summary_Icon_Player is a bare object, and each
		// label has its digits 2 units to its right.
		W.Text("Summary_Icon_AI", t, 2f, 8.5f, "Bots");
		W.Digits("Summary_Value_NbAI", t, 4f, 8f, 4);
		W.Text("GuestLabel", t, 9f, 8.5f, "Guests");
		W.Digits("Summary_Value_NbGuests", t, 11f, 8f, 4);
		W.Text("Summary_Icon_Kills", t, 16f, 8.5f, "Kills");
		W.Digits("Summary_Value_NbKills", t, 18f, 8f, 4);
		Make.Obj("Summary_Icon_Player", t, 1f, 6.5f);
		W.Text("LocalLabel", t, 2f, 6.5f, "Players");
		W.Digits("Summary_Value_NbLocalPlayers", t, 4f, 6f, 4);
		W.Text("Summary_Icon_Time", t, 9f, 6.5f, "Time");
		W.Digits("Summary_Value_TimeLimit", t, 11f, 6f, 4);
		W.Text("Summary_Icon_Record", t, 16f, 6.5f, "Record");
		W.Digits("Summary_Value_SurvivalRecord", t, 18f, 6f, 4);
		W.Sprite("Summary_Play", t, 11f, 3.8f, 7f, 2f, "Launch");
		return Make.Prefab(p);
	}

	static MenuPanel Online()
	{
		MenuPanel p = Panel("OnlinePanel");
		Transform t = p.transform;
		W.Sprite("Button_Info", t, 18.8f, 13f, 1.2f, 1.2f, "?");
		HostScrollList list = Make.Add<HostScrollList>("HostList", t);
		Transform l = list.transform;
		list.titleBar = W.Text("TitleBar", l, 3f, 12.6f, "Creator  Mode Map Time Kills Bots Players Ping").gameObject;
		// The list always has five rows, at y 11.2, 9.9, 8.6, 7.3 and 6.0.
		list.entryList = new HostEntry[5];
		for (int i = 0; i < 5; i++) list.entryList[i] = Entry("HostEntry" + (i + 1), l, 11.2f - 1.3f * i);
		// The halo starts on the first row's y of 11.2.
		list.selectionHalo = W.Hidden(Make.Obj("SelectionHalo", l, 3f, 11.2f)).transform;
		list.notConnectedMessage = W.Hidden(W.Text("NotConnectedMessage", l, 11f, 11.5f, "Not connected to the game server").gameObject);
		list.noGameAvailableMessage = W.Hidden(W.Text("NoGameAvailableMessage", l, 11f, 11.5f, "No game available").gameObject);
		list.createGameInsteadButton = W.Sprite("Button_Online_CreateInstead", l, 11f, 9.8f, 7f, 1.6f, "Create a game instead");
		list.upButton = W.Sprite("Button_Online_Up", l, 18.8f, 10.8f, 1.2f, 1.2f, "Up");
		list.refreshButton = W.Sprite("Button_Online_Refresh", l, 18.8f, 8.5f, 1.2f, 1.2f, "Refresh");
		list.downButton = W.Sprite("Button_Online_Down", l, 18.8f, 6.2f, 1.2f, 1.2f, "Down");
		list.ipButton = W.Sprite("Button_Online_IP", l, 4f, 3.6f, 2.6f, 1.6f, "IP");
		list.filterButton = W.Sprite("Button_Online_Filter", l, 7.2f, 3.6f, 2.6f, 1.6f, "Name");
		list.carrotButton = W.Sprite("Button_Online_Carrot", l, 10.4f, 3.6f, 2.6f, 1.6f, "Carrot Hunt", "Off", "On");
		list.deathmatchButton = W.Sprite("Button_Online_Deathmatch", l, 13.6f, 3.6f, 2.6f, 1.6f, "Deathmatch", "Off", "On");
		list.joinButton = W.Sprite("Button_Online_Join", l, 17.2f, 3.6f, 3.4f, 1.6f, "Join");
		// The IP and name-filter fields share one spot, (11, 7.5).
		list.ipTextField = Make.Add<UITextField>("TextField_IP", l, 11f, 7.5f);
		list.nameFilterTextField = Make.Add<UITextField>("TextField_NameFilter", l, 11f, 7.5f);
		return Make.Prefab(p);
	}

	/// <summary>A row of the host list: the host's values (bots, players in, places and ping in milliseconds) and a
	/// row-wide background to select it.</summary>
	static HostEntry Entry(string name, Transform parent, float y)
	{
		// Columns run left to right to match the title bar's order. Ping gets three digits and
		// bots and player counts one each.
		HostEntry e = Make.Add<HostEntry>(name, parent, 0f, y);
		Transform t = e.transform;
		e.background = W.Box("Background", t, 3f, 0f, 14.6f, 1.1f);
		e.creator = Make.Text("Creator", t, 3.2f, 0.5f);
		e.mode = W.Box("Mode", t, 6.4f, 0.1f, 0.9f, 0.9f);
		e.map = W.Box("Map", t, 7.5f, 0.1f, 0.9f, 0.9f);
		e.timeLimit = W.Digits("TimeLimit", t, 8.6f, 0.1f, 2);
		e.nbKills = W.Digits("NbKills", t, 10.3f, 0.1f, 2);
		e.nbAI = W.Digits("NbAI", t, 12f, 0.1f, 1);
		e.nbConnectedPlayers = W.Digits("NbConnectedPlayers", t, 12.9f, 0.1f, 1);
		e.nbPlayers = W.Digits("NbPlayers", t, 13.7f, 0.1f, 1);
		e.ping = W.Digits("Ping", t, 14.6f, 0.1f, 3);
		return e;
	}

	/// <summary>A banner: one box button per panel of its layout, "Button_Banner_&lt;Panel&gt;", along the top.</summary>
	static MenuPanel Banner(string name, params string[] panels)
	{
		MenuPanel p = Panel(name);
		for (int i = 0; i < panels.Length; i++)
			W.Box("Button_Banner_" + panels[i], p.transform, 2.6f + 3.4f * i, 13.8f, 3f, 1.6f, panels[i]);
		return Make.Prefab(p);
	}
}

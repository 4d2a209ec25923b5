using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System;


public class StartMenu : GameIF
{
	public bool showingCredits=false;
	public Transform cam;
	public AudioSource musicGameObject;
	protected float slidingInitialPosition;
	protected float slidingPosition;
	public bool sliding;
	protected bool slidingStarted;
	protected int needToUpdateMapIcons=0;
	protected float openFeintPanelOpenDelay=0f;
	protected bool goingToModeAfter=false;
	public GameObject showingHelpPage;
	public bool firstChoiceMade=false;
	
	public int currentPosition = 1;

	public MenuPanel[] panelArray = new MenuPanel[10];
	public float launchingDuration = 0.5f;

	public Player playerMenuPrefab;
	public Rabbit rabbitMenuPrefab;
	public int rabbitMenuCount = 25;
	public CellWorld worldMenuPrefab;
	
	public List<ButtonIF> buttonList = new List<ButtonIF>();
	public bool buttonsEnabled = true;
	public bool buttonClicked=true;
	
	public AudioSource clickSound;
	
	
	// retrieve the panel prefabs from the Project window
	public UIManager uiManager;
	public MenuPanel mainPanelPrefab;
	public MenuPanel optionsPanelPrefab;
	public MenuPanel modePanelPrefab;
	public MenuPanel customPanelPrefab;
	public MenuPanel mapPanelPrefab;
	public MenuPanel summaryPanelPrefab;
	public MenuPanel onlinePanelPrefab;
	// retrieve the banner prefabs from the Project window
	public MenuPanel bannerCreate;
	public MenuPanel bannerCustom;
	public MenuPanel bannerProfile;
	public MenuPanel bannerJoin;
	public MenuPanel bannerCustomAfterJoin;
	// keep track of the created banner
	public MenuPanel currentBanner;
	//retrieve the help page prefabs from the Project window
	public GameObject helpPageCustom;
	public GameObject helpPageJoin;
	public GameObject helpPageMode;
	public GameObject helpPageBack;
	
	// to notify the user
	public NotificationDisplayer notificationDisplayer;
	// ask the user for confirmation
	public QuitYesNo quitYesNo;
	
	// keep track of the menu layout
	public enum MenuLayout
	{
		Main,
		Profile,
		Preset,
		Custom,
		Join,
		CustomAfterJoin
	}
	protected MenuLayout currentMenuLayout;
	
	// keep track of the "Join game" button depending on the state of the master server
	protected PackedSprite playOnlineButton;
	
	public enum ButtonStyle
	{
		Text,
		Active,
		Inactive,
		Disabled
	}
	
	// my own magic delegate (see Button_*.cs)
	public delegate void Action();
	
	public void SetButtonStyle(string buttonName,ButtonStyle style)
	{
		GameObject button=GameObject.Find(buttonName);
		Button buttonScript=(Button)(button.GetComponent(typeof(Button)));
		if(buttonScript!=null)
		{
			buttonScript.SetStyle(style);
			return;
		}
		ButtonSprite buttonSprite=(ButtonSprite)(button.GetComponent(typeof(ButtonSprite)));
		if(buttonSprite!=null)
		{
			buttonSprite.SetStyle(style);
			return;
		}
		Debug.LogError("No button");
	}
	
	/***********************************************/
	/* methods that manage button touch actions*/
	
	// "CREATE GAME" button on the main panel
	public void CreateGame()
	{
		// The saved mode picks the layout, so the custom panel appears only when custom was the
		// last mode picked.
		if(PlayerPrefs.GetString("GAME_MODE")=="GAME_MODE_CUSTOM")
			updateMenuLayout(MenuLayout.Custom);
		else
			updateMenuLayout(MenuLayout.Preset);
		
		gotoPanel(modePanelPrefab);
	}
	
	// "JOIN GAME" button on main panel
	public void LoadJoinGamePanel() 
	{
		updateMenuLayout(MenuLayout.Join);
		
		gotoPanel(onlinePanelPrefab);
	}
	
	// "profile" button on main panel
	public void Profile() 
	{
		updateMenuLayout(MenuLayout.Profile);

		gotoPanel(optionsPanelPrefab);
	}
	
	// "Credits" Button
	public void ShowCredits()
	{
		disableAllButtons();
		showingCredits=true;
	}
	
	// "Open Feint" Button on main panel
	public void LoadOpenFeintPanel() 
	{
		openFeintPanelOpenDelay=0.2f;
	}

	// "PLAY ONLINE" Button on game joining panel
	public void LoadUpgradePage() 
	{
		Connection.GetConnection().LoadLevelAdditive("Upgrade");
	}
	

	// preset "Death Match" mode on the mode panel
	public void deathMatchPreset()
	{
		updateMenuLayout(MenuLayout.Preset);
		
		PlayerPrefs.SetString("GAME_MODE","GAME_MODE_DEATHMATCH");
		// Both keys are written so that the custom panel opens later on the same mode as the last
		// preset.
		PlayerPrefs.SetString("CUSTOM_GAME_MODE","GAME_MODE_DEATHMATCH");
		SetButtonStyle("Button_Mode_DeathMatch",ButtonStyle.Active);
		SetButtonStyle("Button_Mode_CarrotHunt",ButtonStyle.Inactive);
		SetButtonStyle("Button_Mode_Survival",ButtonStyle.Inactive);
		SetButtonStyle("Button_Mode_Custom",ButtonStyle.Inactive);
		
		gotoPanel(mapPanelPrefab);
	}
	
	// preset "Carrot Hunt" mode on the mode panel
	public void carrotHuntPreset()
	{
		updateMenuLayout(MenuLayout.Preset);
		
		PlayerPrefs.SetString("GAME_MODE","GAME_MODE_CARROTHUNT");
		PlayerPrefs.SetString("CUSTOM_GAME_MODE","GAME_MODE_CARROTHUNT");
		SetButtonStyle("Button_Mode_DeathMatch",ButtonStyle.Inactive);
		SetButtonStyle("Button_Mode_CarrotHunt",ButtonStyle.Active);
		SetButtonStyle("Button_Mode_Survival",ButtonStyle.Inactive);
		SetButtonStyle("Button_Mode_Custom",ButtonStyle.Inactive);
		
		gotoPanel(mapPanelPrefab);
	}
	
	// preset "Survival" mode on the mode panel
	public void survivalPreset()
	{
		updateMenuLayout(MenuLayout.Preset);
		
		PlayerPrefs.SetString("GAME_MODE","GAME_MODE_SURVIVAL");
		// Survival leaves CUSTOM_GAME_MODE untouched, so the custom panel keeps its last
		// deathmatch or carrot hunt choice.
		SetButtonStyle("Button_Mode_DeathMatch",ButtonStyle.Inactive);
		SetButtonStyle("Button_Mode_CarrotHunt",ButtonStyle.Inactive);
		SetButtonStyle("Button_Mode_Survival",ButtonStyle.Active);
		SetButtonStyle("Button_Mode_Custom",ButtonStyle.Inactive);
		
		gotoPanel(mapPanelPrefab);
	}
	// "Custom" button on the mode panel
	public void custom()
	{
		// GAME_MODE must be set before updateMenuLayout, because adding the custom panel reads the
		// saved modes to set its buttons.
		PlayerPrefs.SetString("GAME_MODE","GAME_MODE_CUSTOM");
		
		updateMenuLayout(MenuLayout.Custom);
		
		// The mode buttons are restyled after the move, because gotoPanel may have just created
		// the mode panel.
		gotoPanel(customPanelPrefab);
		SetButtonStyle("Button_Mode_DeathMatch",ButtonStyle.Inactive);
		SetButtonStyle("Button_Mode_CarrotHunt",ButtonStyle.Inactive);
		SetButtonStyle("Button_Mode_Survival",ButtonStyle.Inactive);
		SetButtonStyle("Button_Mode_Custom",ButtonStyle.Active);
		
	}
	
	// "?" button next to the mode label on the mode panel
	public void ShowModeHelp() 
	{	
		ShowHelpPage(helpPageMode);
	}
	
	// Restore the custom mode the user last played when chosen
	public void customMode()
	{
		// Anything other than deathmatch or carrot hunt, including an empty value, falls back to
		// survival.
		string customGameMode=PlayerPrefs.GetString("CUSTOM_GAME_MODE");
		if(customGameMode=="GAME_MODE_DEATHMATCH")
			deathMatchCustom();
		else if(customGameMode=="GAME_MODE_CARROTHUNT")
			carrotHuntCustom();
		else
			survivalCustom();
	}
	
	// "Death Match" button on the Custom Panel
	public void deathMatchCustom()
	{
		PlayerPrefs.SetString("CUSTOM_GAME_MODE","GAME_MODE_DEATHMATCH");

		// The mode choice is saved even when not upgraded, but the custom controls are only set up
		// for upgraded players.
		if(!MyTapjoy.isUpgraded)
			return;
		
		// adapt the guest count to make the total number of players not exceed 6
		if(PlayerPrefs.GetInt("CUSTOM_DM_BOT_COUNT")+PlayerPrefs.GetInt("CUSTOM_GUEST_COUNT")+PlayerPrefs.GetInt("CUSTOM_LOCAL_COUNT") >6)
		{
			PlayerPrefs.SetInt("CUSTOM_GUEST_COUNT",6-PlayerPrefs.GetInt("CUSTOM_DM_BOT_COUNT")-PlayerPrefs.GetInt("CUSTOM_LOCAL_COUNT"));
			GameObject.Find("NumericalButton_Custom_NbGuestPlayers").GetComponent<NumericalButton>().SetValue(PlayerPrefs.GetInt("CUSTOM_GUEST_COUNT"));
		}
		
		SetButtonStyle("Button_Custom_Deathmatch",ButtonStyle.Active);
		SetButtonStyle("Button_Custom_CarrotHunt",ButtonStyle.Inactive);
		SetButtonStyle("Button_Custom_Survival",ButtonStyle.Inactive);
		GameObject.Find("Button_Custom_PublicOnOff").GetComponent<TickBoxSprite>().Enable(true);
		GameObject.Find("NumericalButton_Custom_Duration").GetComponent<NumericalButton>().Enable(true);
		GameObject.Find("NumericalButton_Custom_NbKills").GetComponent<NumericalButton>().Enable(true);
		GameObject.Find("NumericalButton_Custom_NbAIPlayers").GetComponent<NumericalButton>().Enable(true);
		// The difficulty control is only usable when at least one bot is set, and the guest count
		// only for a public game.
		GameObject.Find("Button_Custom_Difficulty").GetComponent<RotateButtonSprite>().Enable(PlayerPrefs.GetInt("CUSTOM_DM_BOT_COUNT")!=0);
		GameObject.Find("NumericalButton_Custom_NbGuestPlayers").GetComponent<NumericalButton>().Enable(PlayerPrefs.GetInt("CUSTOM_PUBLIC_GAME")==1);
		GameObject.Find("Button_Custom_PublicOnOff").GetComponent<TickBoxSprite>().SetStyle(ButtonStyle.Inactive);
		GameObject.Find("NumericalButton_Custom_Duration").GetComponent<NumericalButton>().SetStyle(ButtonStyle.Inactive);
		GameObject.Find("NumericalButton_Custom_NbKills").GetComponent<NumericalButton>().SetStyle(ButtonStyle.Inactive);
		GameObject.Find("NumericalButton_Custom_NbAIPlayers").GetComponent<NumericalButton>().SetStyle(ButtonStyle.Inactive);
		// Saved bot levels run 1 to 3 while the rotate button index starts at 0, hence the minus
		// one.
		GameObject.Find("Button_Custom_Difficulty").GetComponent<RotateButtonSprite>().SetIndex(PlayerPrefs.GetInt("CUSTOM_DM_BOT_LEVEL")-1);
		GameObject.Find("NumericalButton_Custom_Duration").GetComponent<NumericalButton>().SetValue(PlayerPrefs.GetInt("CUSTOM_DM_TIME_LIMIT"));
		GameObject.Find("NumericalButton_Custom_NbAIPlayers").GetComponent<NumericalButton>().SetValue(PlayerPrefs.GetInt("CUSTOM_DM_BOT_COUNT"));
		GameObject.Find("Button_Custom_Difficulty").GetComponent<RotateButtonSprite>().SetStyle(PlayerPrefs.GetInt("CUSTOM_DM_BOT_COUNT")>0?ButtonStyle.Inactive:ButtonStyle.Disabled);
		GameObject.Find("NumericalButton_Custom_NbGuestPlayers").GetComponent<NumericalButton>().SetStyle(PlayerPrefs.GetInt("CUSTOM_PUBLIC_GAME")==1?ButtonStyle.Inactive:ButtonStyle.Disabled);
	}
	
	// "Carrot Hunt" button on the Custom Panel
	public void carrotHuntCustom()
	{
		PlayerPrefs.SetString("CUSTOM_GAME_MODE","GAME_MODE_CARROTHUNT");

		if(!MyTapjoy.isUpgraded)
			return;
		
		// adapt the guest count to make the total number of players not exceed 6
		if(PlayerPrefs.GetInt("CUSTOM_CH_BOT_COUNT")+PlayerPrefs.GetInt("CUSTOM_GUEST_COUNT")+PlayerPrefs.GetInt("CUSTOM_LOCAL_COUNT") >6)
		{
			PlayerPrefs.SetInt("CUSTOM_GUEST_COUNT",6-PlayerPrefs.GetInt("CUSTOM_CH_BOT_COUNT")-PlayerPrefs.GetInt("CUSTOM_LOCAL_COUNT"));
			GameObject.Find("NumericalButton_Custom_NbGuestPlayers").GetComponent<NumericalButton>().SetValue(PlayerPrefs.GetInt("CUSTOM_GUEST_COUNT"));
		}
		
		SetButtonStyle("Button_Custom_Deathmatch",ButtonStyle.Inactive);
		SetButtonStyle("Button_Custom_CarrotHunt",ButtonStyle.Active);
		SetButtonStyle("Button_Custom_Survival",ButtonStyle.Inactive);
		GameObject.Find("Button_Custom_PublicOnOff").GetComponent<TickBoxSprite>().Enable(true);
		GameObject.Find("NumericalButton_Custom_Duration").GetComponent<NumericalButton>().Enable(true);
		GameObject.Find("NumericalButton_Custom_NbKills").GetComponent<NumericalButton>().Enable(false);
		GameObject.Find("NumericalButton_Custom_NbAIPlayers").GetComponent<NumericalButton>().Enable(true);
		GameObject.Find("Button_Custom_Difficulty").GetComponent<RotateButtonSprite>().Enable(PlayerPrefs.GetInt("CUSTOM_CH_BOT_COUNT")!=0);
		GameObject.Find("NumericalButton_Custom_NbGuestPlayers").GetComponent<NumericalButton>().Enable(PlayerPrefs.GetInt("CUSTOM_PUBLIC_GAME")==1);
		GameObject.Find("Button_Custom_PublicOnOff").GetComponent<TickBoxSprite>().SetStyle(ButtonStyle.Inactive);
		GameObject.Find("NumericalButton_Custom_Duration").GetComponent<NumericalButton>().SetStyle(ButtonStyle.Inactive);
		GameObject.Find("NumericalButton_Custom_NbKills").GetComponent<NumericalButton>().SetStyle(ButtonStyle.Disabled);
		GameObject.Find("NumericalButton_Custom_NbAIPlayers").GetComponent<NumericalButton>().SetStyle(ButtonStyle.Inactive);
		GameObject.Find("Button_Custom_Difficulty").GetComponent<RotateButtonSprite>().SetIndex(PlayerPrefs.GetInt("CUSTOM_CH_BOT_LEVEL")-1);
		GameObject.Find("NumericalButton_Custom_Duration").GetComponent<NumericalButton>().SetValue(PlayerPrefs.GetInt("CUSTOM_CH_TIME_LIMIT"));
		GameObject.Find("NumericalButton_Custom_NbAIPlayers").GetComponent<NumericalButton>().SetValue(PlayerPrefs.GetInt("CUSTOM_CH_BOT_COUNT"));
		GameObject.Find("Button_Custom_Difficulty").GetComponent<RotateButtonSprite>().SetStyle(PlayerPrefs.GetInt("CUSTOM_CH_BOT_COUNT")>0?ButtonStyle.Inactive:ButtonStyle.Disabled);
		GameObject.Find("NumericalButton_Custom_NbGuestPlayers").GetComponent<NumericalButton>().SetStyle(PlayerPrefs.GetInt("CUSTOM_PUBLIC_GAME")==1?ButtonStyle.Inactive:ButtonStyle.Disabled);

	}
	
	// "Survival" button on the Custom Panel
	public void survivalCustom()
	{
		PlayerPrefs.SetString("CUSTOM_GAME_MODE","GAME_MODE_SURVIVAL");	

		if(!MyTapjoy.isUpgraded)
			return;
			
		SetButtonStyle("Button_Custom_Deathmatch",ButtonStyle.Inactive);
		SetButtonStyle("Button_Custom_CarrotHunt",ButtonStyle.Inactive);
		SetButtonStyle("Button_Custom_Survival",ButtonStyle.Active);
		GameObject.Find("Button_Custom_PublicOnOff").GetComponent<TickBoxSprite>().Enable(false);
		GameObject.Find("NumericalButton_Custom_Duration").GetComponent<NumericalButton>().Enable(false);
		GameObject.Find("NumericalButton_Custom_NbKills").GetComponent<NumericalButton>().Enable(false);
		GameObject.Find("NumericalButton_Custom_NbAIPlayers").GetComponent<NumericalButton>().Enable(false);
		GameObject.Find("Button_Custom_Difficulty").GetComponent<RotateButtonSprite>().Enable(false);
		GameObject.Find("NumericalButton_Custom_NbGuestPlayers").GetComponent<NumericalButton>().Enable(false);
		GameObject.Find("Button_Custom_PublicOnOff").GetComponent<TickBoxSprite>().SetStyle(ButtonStyle.Disabled);
		GameObject.Find("NumericalButton_Custom_Duration").GetComponent<NumericalButton>().SetStyle(ButtonStyle.Disabled);
		GameObject.Find("NumericalButton_Custom_NbKills").GetComponent<NumericalButton>().SetStyle(ButtonStyle.Disabled);
		GameObject.Find("NumericalButton_Custom_NbAIPlayers").GetComponent<NumericalButton>().SetStyle(ButtonStyle.Disabled);
		GameObject.Find("Button_Custom_Difficulty").GetComponent<RotateButtonSprite>().SetStyle(ButtonStyle.Disabled);
		GameObject.Find("NumericalButton_Custom_NbGuestPlayers").GetComponent<NumericalButton>().SetStyle(ButtonStyle.Disabled);
	}
	
	
	// "OK" button on the Custom Panel
	public void customValidate()
	{
		gotoPanel(mapPanelPrefab);
	}
	
	// enable user to choose number of kills for Custom mode
	public void changeCustomNbKills()
	{
		PlayerPrefs.SetInt("CUSTOM_DM_KILL_COUNT",GameObject.Find("NumericalButton_Custom_NbKills").GetComponent<NumericalButton>().getValue());
	}
	
	// enable user to choose length of game for Custom mode
	public void changeGameDuration()
	{
		if(PlayerPrefs.GetString("CUSTOM_GAME_MODE")=="GAME_MODE_DEATHMATCH")
			PlayerPrefs.SetInt("CUSTOM_DM_TIME_LIMIT",GameObject.Find("NumericalButton_Custom_Duration").GetComponent<NumericalButton>().getValue());
		else
			PlayerPrefs.SetInt("CUSTOM_CH_TIME_LIMIT",GameObject.Find("NumericalButton_Custom_Duration").GetComponent<NumericalButton>().getValue());
	}
	
	// enable user to choose AI difficulty level for Custom mode
	public void changeAILevel()
	{
		string difficulty=GameObject.Find("Button_Custom_Difficulty").GetComponent<RotateButtonSprite>().getChoice();
		if(PlayerPrefs.GetString("CUSTOM_GAME_MODE")=="GAME_MODE_DEATHMATCH")
			PlayerPrefs.SetInt("CUSTOM_DM_BOT_LEVEL",(difficulty=="Easy")?1:(difficulty=="Medium")?2:3);
		else
			PlayerPrefs.SetInt("CUSTOM_CH_BOT_LEVEL",(difficulty=="Easy")?1:(difficulty=="Medium")?2:3);
	}
	
	// enable user to choose AI count for Custom mode
	public void changeAICount()
	{
		if(PlayerPrefs.GetString("CUSTOM_GAME_MODE")=="GAME_MODE_DEATHMATCH")
		{
			PlayerPrefs.SetInt("CUSTOM_DM_BOT_COUNT",GameObject.Find("NumericalButton_Custom_NbAIPlayers").GetComponent<NumericalButton>().getValue());
			// The guest button's reduceValue writes CUSTOM_GUEST_COUNT itself, keeping the total
			// of 6 without a second save here.
			if(PlayerPrefs.GetInt("CUSTOM_DM_BOT_COUNT")+PlayerPrefs.GetInt("CUSTOM_GUEST_COUNT")+PlayerPrefs.GetInt("CUSTOM_LOCAL_COUNT") >6)
			{
				GameObject.Find("NumericalButton_Custom_NbGuestPlayers").GetComponent<NumericalButton>().reduceValue(); // sets "CUSTOM_GUEST_COUNT"
			}
			GameObject.Find("Button_Custom_Difficulty").GetComponent<RotateButtonSprite>().Enable(PlayerPrefs.GetInt("CUSTOM_DM_BOT_COUNT")>0);
			GameObject.Find("Button_Custom_Difficulty").GetComponent<RotateButtonSprite>().SetStyle(PlayerPrefs.GetInt("CUSTOM_DM_BOT_COUNT")>0?ButtonStyle.Inactive:ButtonStyle.Disabled);
		}
		else
		{
			PlayerPrefs.SetInt("CUSTOM_CH_BOT_COUNT",GameObject.Find("NumericalButton_Custom_NbAIPlayers").GetComponent<NumericalButton>().getValue());
			if(PlayerPrefs.GetInt("CUSTOM_CH_BOT_COUNT")+PlayerPrefs.GetInt("CUSTOM_GUEST_COUNT")+PlayerPrefs.GetInt("CUSTOM_LOCAL_COUNT") >6)
			{
				GameObject.Find("NumericalButton_Custom_NbGuestPlayers").GetComponent<NumericalButton>().reduceValue(); // sets "CUSTOM_GUEST_COUNT"
			}
			GameObject.Find("Button_Custom_Difficulty").GetComponent<RotateButtonSprite>().Enable(PlayerPrefs.GetInt("CUSTOM_CH_BOT_COUNT")>0);
			GameObject.Find("Button_Custom_Difficulty").GetComponent<RotateButtonSprite>().SetStyle(PlayerPrefs.GetInt("CUSTOM_CH_BOT_COUNT")>0?ButtonStyle.Inactive:ButtonStyle.Disabled);
		}
	}
	
	// enable user to choose guest player count for Custom mode
	public void changeCustomGuestPlayers()
	{
		int botCount=PlayerPrefs.GetString("CUSTOM_GAME_MODE")=="GAME_MODE_DEATHMATCH"?PlayerPrefs.GetInt("CUSTOM_DM_BOT_COUNT"):PlayerPrefs.GetInt("CUSTOM_CH_BOT_COUNT");
		PlayerPrefs.SetInt("CUSTOM_GUEST_COUNT",GameObject.Find("NumericalButton_Custom_NbGuestPlayers").GetComponent<NumericalButton>().getValue());
		if(botCount+PlayerPrefs.GetInt("CUSTOM_GUEST_COUNT")+PlayerPrefs.GetInt("CUSTOM_LOCAL_COUNT") >6)
		{
			// With bots set, a guest increase past 6 lowers the bot count; with no bots, it lowers
			// the local players instead.
			if(botCount>0)
				GameObject.Find("NumericalButton_Custom_NbAIPlayers").GetComponent<NumericalButton>().reduceValue(); // sets "CUSTOM_DM_BOT_COUNT" then "CUSTOM_CH_BOT_COUNT"
			else
				GameObject.Find("NumericalButton_Custom_NbLocalPlayers").GetComponent<NumericalButton>().reduceValue(); // sets "CUSTOM_LOCAL_COUNT"
		}
	}
	
	// enable user to choose local player count for Custom mode
	public void changeCustomLocalPlayers()
	{
		PlayerPrefs.SetInt("CUSTOM_LOCAL_COUNT",GameObject.Find("NumericalButton_Custom_NbLocalPlayers").GetComponent<NumericalButton>().getValue());
		int botCount=PlayerPrefs.GetString("CUSTOM_GAME_MODE")=="GAME_MODE_DEATHMATCH"?PlayerPrefs.GetInt("CUSTOM_DM_BOT_COUNT"):PlayerPrefs.GetInt("CUSTOM_CH_BOT_COUNT");
		if(botCount+PlayerPrefs.GetInt("CUSTOM_GUEST_COUNT")+PlayerPrefs.GetInt("CUSTOM_LOCAL_COUNT") >6)
		{
			GameObject.Find("NumericalButton_Custom_NbGuestPlayers").GetComponent<NumericalButton>().reduceValue(); // sets "CUSTOM_GUEST_COUNT"
		}
	}
	
	// enable user to choose if game should be joinable for Custom mode
	public void changePublicGame()
	{
		PlayerPrefs.SetInt("CUSTOM_PUBLIC_GAME",GameObject.Find("Button_Custom_PublicOnOff").GetComponent<TickBoxSprite>().IsOn()?1:0);
		GameObject.Find("NumericalButton_Custom_NbGuestPlayers").GetComponent<NumericalButton>().Enable(GameObject.Find("Button_Custom_PublicOnOff").GetComponent<TickBoxSprite>().IsOn());
		GameObject.Find("NumericalButton_Custom_NbGuestPlayers").GetComponent<NumericalButton>().SetStyle(PlayerPrefs.GetInt("CUSTOM_PUBLIC_GAME")==1?ButtonStyle.Inactive:ButtonStyle.Disabled);
	}
	
	// "?" button next to the Custom label on the Custom Panel
	public void ShowCustomHelp()
	{	
		ShowHelpPage(helpPageCustom);
	}
	

	// "Spring Valley" map on the map panel
	public void springMap()
	{
		PlayerPrefs.SetString("MAP","MAP_SPRING");

		// Icons are refreshed before leaving the map panel so the selection light matches the new
		// map.
		updateMapIcons();
		
		// go to summary panel
		gotoPanel(summaryPanelPrefab);
	}
	
	// "Summer Valley" map on the map panel
	public void summerMap()
	{
		PlayerPrefs.SetString("MAP","MAP_SUMMER");

		updateMapIcons();
		
		// go to summary panel
		gotoPanel(summaryPanelPrefab);
	}
	
	// "Fall Valley" map on the map panel
	public void fallMap()
	{
		PlayerPrefs.SetString("MAP","MAP_FALL");

		updateMapIcons();
		
		// go to summary panel
		gotoPanel(summaryPanelPrefab);
	}
	
	// "Winter Valley" map on the map panel
	public void winterMap()
	{
		PlayerPrefs.SetString("MAP","MAP_WINTER");

		updateMapIcons();
		
		// go to summary panel
		gotoPanel(summaryPanelPrefab);
	}
	
	// when a map is selected turn the selection light on this map on and off the others
	protected void updateMapIcons()
	{	
		GameObject.Find("Button_Map_Spring").GetComponent<ButtonSprite>().packedSprite.PlayAnim(PlayerPrefs.GetString("MAP")=="MAP_SPRING"?"On":"Off");
		GameObject.Find("Button_Map_Summer").GetComponent<ButtonSprite>().packedSprite.PlayAnim(PlayerPrefs.GetString("MAP")=="MAP_SUMMER"?"On":"Off");
		GameObject.Find("Button_Map_Fall").GetComponent<ButtonSprite>().packedSprite.PlayAnim(PlayerPrefs.GetString("MAP")=="MAP_FALL"?"On":"Off");
		GameObject.Find("Button_Map_Winter").GetComponent<ButtonSprite>().packedSprite.PlayAnim(PlayerPrefs.GetString("MAP")=="MAP_WINTER"?"On":"Off");
	}

	// "LAUNCH" button on the summary panel
	public void LaunchGame()
	{
		Connection.GetConnection().CreateGameAsServer();
	}
	
	// "MUSIC" on/off Button on the options panel
	public void toggleMusic()
	{
		PlayerPrefs.SetInt("MUSIC",GameObject.Find("Button_Options_MusicOnOff").GetComponent<TickBoxSprite>().IsOn()?1:0);
		// The static flag follows the saved value so other scenes read the same setting.
		musicOn=PlayerPrefs.GetInt("MUSIC")==1;

		if(musicGameObject)
			musicGameObject.gameObject.active=musicOn;
	}
	
	// "FX SOUND" on/off Button on the options panel
	public void toggleFXSound()
	{
		PlayerPrefs.SetInt("FX_SOUND",GameObject.Find("Button_Options_FXSoundOnOff").GetComponent<TickBoxSprite>().IsOn()?1:0);
		FXSoundOn=PlayerPrefs.GetInt("FX_SOUND")==1;
	}
	
	// "GORE" on/off Button on the options panel
	public void toggleGore()
	{
		PlayerPrefs.SetInt("GORE",GameObject.Find("Button_Options_Gore").GetComponent<TickBoxSprite>().IsOn()?1:0);
	}
	
	// "CONTROLS" Button on the options panel
	public void toggleControls()
	{
		// Both "Arrows" and any other choice save CONTROLS_ARROWS_LEFT.
		PlayerPrefs.SetString("CONTROLS",
			GameObject.Find("Button_Options_Controls").GetComponent<RotateButtonSprite>().getChoice()=="Joystick"?
							  "CONTROLS_JOYSTICK":
			GameObject.Find("Button_Options_Controls").GetComponent<RotateButtonSprite>().getChoice()=="Arrows"?
							  "CONTROLS_ARROWS_LEFT":
							  "CONTROLS_ARROWS_LEFT"
			);
	}
	
	// Go to mode panel after join form
	public void CreateInstead()
	{
		// animate the camera : move to the right to reach the mode panel
		goToMain();

		// The move to the mode panel is delayed until the camera settles on the main panel; Update
		// then calls GoToModeAfterJoin.
		goingToModeAfter=true;
	}
	/// <summary>
	/// Rebuilds the create layout from the saved mode and then moves to the mode panel, like
	/// CreateGame.
	/// </summary>
	protected void GoToModeAfterJoin()
	{
		goingToModeAfter=false;
		if(PlayerPrefs.GetString("GAME_MODE")=="GAME_MODE_CUSTOM")
			updateMenuLayout(MenuLayout.Custom);
		else
			updateMenuLayout(MenuLayout.Preset);
		gotoPanel(modePanelPrefab);

	}
	
	// "?" button near the title of the join panel
	public void ShowJoinHelp()
	{	
		ShowHelpPage(helpPageJoin);
	}
	
	// "AlleNia" button on the Credits page
	public void gotoAlleNiaSite()
	{
		Application.OpenURL("http://www.allenia.com");
	}
	
	
	// displays and hides a help page
	public void ShowHelpPage(GameObject helpPage)
	{
		disableAllButtons();
		// hide already shown page if any
		if(showingHelpPage!=null)
			showingHelpPage.active=false;
		showingHelpPage=helpPage;
		
		// Marks the opening touch as used so the same press does not close the page in Update.
		buttonClicked=true;
	}
	
	public void HideHelpPage()
	{
		if(showingHelpPage!=null)
		{
			showingHelpPage.active=false;
			helpPageBack.active=false;		
			showingHelpPage=null;
		}
		// Buttons are enabled again even when no help page was shown.
		enableAllButtons();
		
		buttonClicked=true;
	}
	
	/***************************************************/
	/* Manage panels */
	
	// called by the Map Like button and on the main panel
	public void goToMain()
	{
		gotoPanel(mainPanelPrefab);
	}
	
	// called by the Play Like button
	public void goToMode()
	{
		gotoPanel(modePanelPrefab);
	}
	
	// called by the "Custom" button on the Create Game panel
	public void goToCustom()
	{
		gotoPanel(customPanelPrefab);
	}
	
	// called by several buttons
	public void goToMap()
	{
		gotoPanel(mapPanelPrefab);
	}
	
	// called by the Play Like button
	public void goToSummary()
	{
		gotoPanel(summaryPanelPrefab);
	}
	
	// called by several buttons
	public void goToOptions()
	{
		gotoPanel(optionsPanelPrefab);
	}
		
	// called by the Back Like button on the mode panel of a join game
	public void goToJoin()
	{
		gotoPanel(onlinePanelPrefab);
	}

	/* methods that add or remove panels from the menu*/
	
	private void Awake() 
	{
		// tell the connection about this menu
		Connection.GetConnection().menu=this;
		
		// if there is no playerPref yet, or if this is a fresh restart of the game,
		// fill the playerPref with suitable default values
		if(!PlayerPrefs.HasKey("GAME_MODE"))
			PlayerPrefs.SetString("GAME_MODE","GAME_MODE_CARROTHUNT");
		if(!PlayerPrefs.HasKey("CUSTOM_GAME_MODE"))
			PlayerPrefs.SetString("CUSTOM_GAME_MODE","GAME_MODE_CARROTHUNT");
		if(!PlayerPrefs.HasKey("CUSTOM_PUBLIC_GAME"))
			PlayerPrefs.SetInt("CUSTOM_PUBLIC_GAME",1);
		if(!PlayerPrefs.HasKey("CUSTOM_DM_TIME_LIMIT"))
			PlayerPrefs.SetInt("CUSTOM_DM_TIME_LIMIT",3);
		if(!PlayerPrefs.HasKey("CUSTOM_CH_TIME_LIMIT"))
			PlayerPrefs.SetInt("CUSTOM_CH_TIME_LIMIT",3);
		if(!PlayerPrefs.HasKey("CUSTOM_DM_KILL_COUNT"))
			PlayerPrefs.SetInt("CUSTOM_DM_KILL_COUNT",10);
		if(!PlayerPrefs.HasKey("CUSTOM_DM_BOT_COUNT"))
			PlayerPrefs.SetInt("CUSTOM_DM_BOT_COUNT",2);
		if(!PlayerPrefs.HasKey("CUSTOM_CH_BOT_COUNT"))
			PlayerPrefs.SetInt("CUSTOM_CH_BOT_COUNT",2);
		if(!PlayerPrefs.HasKey("CUSTOM_DM_BOT_LEVEL"))
			PlayerPrefs.SetInt("CUSTOM_DM_BOT_LEVEL",1); // Easy
		if(!PlayerPrefs.HasKey("CUSTOM_CH_BOT_LEVEL"))
			PlayerPrefs.SetInt("CUSTOM_CH_BOT_LEVEL",1); // Easy
		if(!PlayerPrefs.HasKey("CUSTOM_LOCAL_COUNT"))
			PlayerPrefs.SetInt("CUSTOM_LOCAL_COUNT",1);
		if(!PlayerPrefs.HasKey("CUSTOM_GUEST_COUNT"))
			PlayerPrefs.SetInt("CUSTOM_GUEST_COUNT",3);
		if(!PlayerPrefs.HasKey("LANGUAGE"))
			PlayerPrefs.SetString("LANGUAGE","LANGUAGE_ENGLISH");
		if(!PlayerPrefs.HasKey("MAP"))
			PlayerPrefs.SetString("MAP","MAP_SPRING");
		if(!PlayerPrefs.HasKey("MUSIC"))
			PlayerPrefs.SetInt("MUSIC",1); // 1=on, 0=off
		if(!PlayerPrefs.HasKey("FX_SOUND"))
			PlayerPrefs.SetInt("FX_SOUND",1); // 1=on, 0=off
		if(!PlayerPrefs.HasKey("CONTROLS"))
			PlayerPrefs.SetString("CONTROLS","CONTROLS_ARROWS_LEFT");//possible values : CONTROLS_ARROWS_LEFT, CONTROLS_ARROWS_RIGHT, CONTROLS_JOYSTICK
		if(!PlayerPrefs.HasKey("SERVER_IP"))
			PlayerPrefs.SetString("SERVER_IP","127.0.0.1");
		if(!PlayerPrefs.HasKey("SERVER_PORT"))
			PlayerPrefs.SetString("SERVER_PORT","25001");
		if(!PlayerPrefs.HasKey("CARROT_FILTER_ON"))
		{
			PlayerPrefs.SetInt("CARROT_FILTER_ON",1);
		}
		if(!PlayerPrefs.HasKey("DEATHMATCH_FILTER_ON"))
		{
			PlayerPrefs.SetInt("DEATHMATCH_FILTER_ON",1);
		}
		if(!PlayerPrefs.HasKey("USER_PROFILE_NAME"))
		{
			PlayerPrefs.SetString("USER_PROFILE_NAME","Noob");
		}
		if(!PlayerPrefs.HasKey("NAME_FILTER"))
		{
			PlayerPrefs.SetString("NAME_FILTER",string.Empty);
		}
		if(Application.platform==RuntimePlatform.WindowsWebPlayer ||
			Application.platform==RuntimePlatform.OSXWebPlayer ||
			Application.platform==RuntimePlatform.LinuxPlayer
		)
		{
			// on the web players and on Linux the game is always upgraded
			if(!PlayerPrefs.HasKey("UPGRADED"))
			{
				PlayerPrefs.SetString("UPGRADED",string.Empty);
			}
		}
		
		// some settings must be set as static settings right away
		musicOn=PlayerPrefs.GetInt("MUSIC")==1;
		FXSoundOn=PlayerPrefs.GetInt("FX_SOUND")==1;
		
		if(musicOn)
		{
			if(musicGameObject!=null)
				musicGameObject.gameObject.active=true;
		}
		
		notificationDisplayer.Initialize(this);
		quitYesNo.Initialize(this);
		
		// initialize the panels
		addPanel(mainPanelPrefab,1);
		
		// "AlleNia" button on the credits page
		GameObject.Find("Button_Credits_AlleNia").GetComponent<Button>().Initialize(this,new Action(this.gotoAlleNiaSite));
		

		SetupWorld(worldMenuPrefab);
		
		MyTapjoy.CheckForUpgrade();
		
		// register the current records in openFeint
		OpenFeintIF.SetHighScore("LDB_CARROTS",Achievements.RetrieveInteger("LDB_CARROTS"));
		OpenFeintIF.SetHighScore("LDB_KILLS",Achievements.RetrieveInteger("LDB_KILLS"));
	}
	
	private void Start()
	{
		// now the client have decided it doesn't care about master server entries anymore
		MasterServer.UnregisterHost();
		
		//place rabbits everywhere in the world (side effect : preload the rabbit model)
		for(int i=0; i<rabbitMenuCount; i++)
		{
			 Player rabbitPlayer = (Player)GameObject.Instantiate(playerMenuPrefab);
			 rabbitPlayer.transform.parent=transform;
		     rabbitPlayer.Initialize(false,this, null, rabbitMenuPrefab, Color.white, Color.white, 0, "MenuBot");
			 playerList.Add(rabbitPlayer);
		}

	}

	/**************************************/
	/* camera and panels positions management
	*/
	
	private void Update() 
	{
		// discard anything as long as first choice not made
		if(!firstChoiceMade)
			return;
			
		MenuCameraScript							cameraScript=((MenuCameraScript)cam.GetComponent(typeof(MenuCameraScript)));
		
		// if there was a request for launching go to pre game panel, handle request when the camera is stabilized
		if(goingToModeAfter && cameraScript.IsStabilized())
		{
			GoToModeAfterJoin();
		}
				
		//handle the request to update the map icons
		if(needToUpdateMapIcons!=0 )
		{
			// Any value above 1 only counts down, so the icons are refreshed on the frame the
			// counter reaches 1 and never while it is still higher.
			if(needToUpdateMapIcons==1)
			{
				updateMapIcons();
				needToUpdateMapIcons=0;
			}
			else
				needToUpdateMapIcons--;
		}
		
		//handle the request to open the open feint panel
		if(openFeintPanelOpenDelay>0f)
		{
			openFeintPanelOpenDelay-=Time.deltaTime;
			if(openFeintPanelOpenDelay<=0f)
			{
				OpenFeintIF.LaunchDashboard();
				openFeintPanelOpenDelay=0f;
			}
		}
		
		// The join button is looked up again each frame until found, then its animation follows
		// the master server state.
		if(playOnlineButton==null)
		{
			GameObject joinButton=GameObject.Find("Button_Main_JoinGame");
			if(joinButton)
				playOnlineButton=(PackedSprite)joinButton.GetComponent(typeof(PackedSprite));
		}
		if(playOnlineButton!=null)
		{
			if(Connection.GetConnection().masterServerManager.ready)
			{
				playOnlineButton.PlayAnim("Connected");
			}
			else
			{
				playOnlineButton.PlayAnim("NotConnected");
			}
		}
			
		// highlight the banner's buttons depending on the current banner and position
		highlightBanner();
		
		// focus on the needed text field
		FocusOnTextField();
		
		// Read once before keyboard handling so the rest of the frame uses one touch state.
		bool touching=Input.touches.Length>0 || Input.GetMouseButton(0);
		ManageKeyboardInput();
		if(showingHelpPage!=null)
		{
			if(Connection.GetConnection().menuOverlayIsGray)
			{
				showingHelpPage.active=true;
				helpPageBack.active=true;
			}
			if(touching)
			{
				// A touch that began on the button that opened the help page must not close it at
				// once; buttonClicked is cleared only on a frame with no touch.
				if(buttonClicked)
					return;
				HideHelpPage();
				return;
			}
		}
		
		// no touch
		if(!touching)
		{
			if(sliding)
			{
				// A release completes a swipe to the next panel when the finger travelled more
				// than half a screen width to the left, or more than 5% while the camera is still
				// moving that way; the next block is the mirror case for the previous panel.
				if(	slidingPosition-slidingInitialPosition<-0.5f ||
					(	slidingPosition-slidingInitialPosition<-0.05f && 
						cameraScript.speed>0f
					)
				)
				{
					// Moving right needs an occupied slot at currentPosition+1; the array has 10
					// slots, so this relies on the last slot never being the current one.
					if(panelArray[currentPosition+1]!=null)
					{
						gotoPanel(currentPosition+1);
					}
				}
				if(	slidingPosition-slidingInitialPosition>0.5f ||
					(	slidingPosition-slidingInitialPosition>0.05f && 
						cameraScript.speed<0f
					)
				)
				{
					if(panelArray[currentPosition-1]!=null)
					{
						gotoPanel(currentPosition-1);
					}
				}
			}
			sliding=false;
			slidingStarted=false;
			// Clearing these only on release makes each touch act on at most one button, bot or
			// swipe until the finger is lifted.
			buttonClicked=false;
			return;
		}

		// The screen is touched 
		if(showingCredits)
		{
			if(buttonClicked)
				return;
				
			// handle touch as long as in credits
			if(cameraScript.creditsPhase!=MenuCameraScript.CreditsPhase.Credits)
				return;
			// Handle touches on the allenia link button
			if(	GameObject.Find("Button_Credits_AlleNia").GetComponent<Button>().IsTouched() && 
				cameraScript.creditsPhase==MenuCameraScript.CreditsPhase.Credits
			)
			{
				gotoAlleNiaSite();
				buttonClicked=true;
				return;
			}

			// slide the seat, enable vertical moves for the credits
			if(!sliding && world!=null)
			{
				// touch
				if(Input.touches.Length>0)
				{
					slidingInitialPosition=Input.touches[0].position.y/Screen.height;
					slidingPosition=slidingInitialPosition;
					sliding=true;
				}
				// mouse
				else if(Input.GetMouseButton(0))
				{
					slidingInitialPosition=Input.mousePosition.y/Screen.height;
					slidingPosition=slidingInitialPosition;
					sliding=true;
				}
				
			}

			if(sliding)
			{
				float v=-1f;
				if(Input.touches.Length>0)
				{
					
					float maxDistance=-1;
					foreach(Touch touch in Input.touches)
					{
						float distance=Mathf.Abs(touch.position.y/Screen.height-slidingPosition);
						// Only the first touch is taken, because maxDistance holds the distance of
						// the first touch and a distance is at most 1 after dividing by the screen
						// size, so the test above 2 does not pass afterwards.
						if(maxDistance==-1 || maxDistance>2) // magic number to indicate a multitouch that has become single touch
						{
							v=touch.position.y/Screen.height;
							maxDistance=distance;
						}
					}
					// The stored position is moved onto the touch only when it jumped by more than
					// 20% of the screen, which makes a finger change not scroll the view.
					if(maxDistance>0.2)
						slidingPosition=v;
				}
				else
					v=Input.mousePosition.y/Screen.height;

				v=Mathf.Min(v,1);
				v=Mathf.Max(v,0);
				// The credits move vertically by the change in normalised y times the menu height;
				// v is clamped to 0..1 so a touch outside the screen cannot overshoot.
				cameraScript.shiftVertically((slidingPosition-v)*cameraScript.menuHeight);
				slidingPosition=v;
			}
		}
		else
		{
			if(buttonsEnabled && !sliding && !Connection.GetConnection().launchingGame)
			{
				// A button fires on the first frame of a touch only; the later frames of the same
				// touch return here until release.
				if(buttonClicked)
					return;
				// First handle touches on buttons
				foreach(ButtonIF button in buttonList)
				{
					if(button!=null && button.IsTouched())
					{
						button.Action();
						// Any button may have changed a saved preference, so the summary is
						// refreshed after every button action.
						updateSummaryPanel();
						buttonClicked=true;
						playClickSound();
						return;
					}
				}
			}
			
			// kill the menu rabbits that are touched
			bool hasKilledBot=false;
			// A bot hit marks the touch as used, so the same touch cannot also start a swipe
			// below.
			if(!sliding && world!=null)
			{
				foreach(Rabbit rabbit in world.rabbitList)
				{
					if(rabbit.isTouched(cam))
					{
						rabbit.Die();
						Achievements.MenuKillAchievement();
						buttonClicked=true;
						hasKilledBot=true;
						break;
					}
				}
			}
			
			// slide the seat, enable horizontal moves for the menu
			if(!buttonClicked && !hasKilledBot && buttonsEnabled && !Connection.GetConnection().launchingGame)
			{
				if(!sliding)
				{
					// touch
					if(Input.touches.Length>0)
					{
						slidingInitialPosition=Input.touches[0].position.x/Screen.width;
						slidingPosition=slidingInitialPosition;
						sliding=true;
					}
					// mouse
					else if(Input.GetMouseButton(0))
					{
						slidingInitialPosition=Input.mousePosition.x/Screen.width;
						slidingPosition=slidingInitialPosition;
						sliding=true;
					}
				}
				if(sliding)
				{
					float v=-1f;
					if(Input.touches.Length>0)
					{
						
						float maxDistance=-1;
						foreach(Touch touch in Input.touches)
						{
							float distance=Mathf.Abs(touch.position.x/Screen.width-slidingPosition);
							if(maxDistance==-1 || maxDistance>2) // magic number to indicate a multitouch that has become single touch
							{
								v=touch.position.x/Screen.width;
								maxDistance=distance;
							}
						}
						if(maxDistance>0.2)
							slidingPosition=v;
					}
					else
						v=Input.mousePosition.x/Screen.width;

					v=Mathf.Min(v,1);
					v=Mathf.Max(v,0);
					
					// A drag only starts moving the camera after the finger has left its first
					// position by more than 5% of the screen width; the start point is then reset
					// so the camera does not jump by that 5%.
					if(slidingStarted)
						cameraScript.shift((slidingPosition-v)*cameraScript.menuWidth);
					else
					{
						if(Mathf.Abs(v-slidingInitialPosition)>0.05f)
						{
							slidingStarted=true;
							slidingInitialPosition=v;
						}
					}
					slidingPosition=v;
				}
			}
		}
	}
	
	// discard keyboard input during motion
	protected void ManageKeyboardInput()
	{
		MenuCameraScript							cameraScript=((MenuCameraScript)cam.GetComponent(typeof(MenuCameraScript)));
		
		// Keys are ignored while the camera moves sideways, so repeated presses cannot skip panels
		// mid-move.
		if(cameraScript.IsMovingHorizontally())
			return;

		if(Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) 
		{
			// GOTO NEXT PANEL OR VALIDATE PANEL CHOICES
			if(showingCredits)
			{
				cameraScript.StopShowingCredits();
			}
			else if(panelArray[currentPosition].name==mainPanelPrefab.name)
			{
				LoadJoinGamePanel();
			}
			else if(panelArray[currentPosition].name==optionsPanelPrefab.name)
			{
				goToMain();
			}
			else if(panelArray[currentPosition].name==customPanelPrefab.name)
			{
				customValidate();
			}
			else if(panelArray[currentPosition].name==modePanelPrefab.name)
			{
				gotoPanel(currentPosition+1);
			}
			else if(panelArray[currentPosition].name==mapPanelPrefab.name)
			{
				goToSummary();
			}
			else if(panelArray[currentPosition].name==summaryPanelPrefab.name)
			{
				LaunchGame();
			}
		}
		
		// Index 1 is the main panel, so Left and Escape never go below it.
		if(Input.GetKeyDown(KeyCode.LeftArrow) && currentPosition>1 && !showingCredits) 
		{
			// GOTO AUTHORIZED PREVIOUS PANEL
			gotoPanel(currentPosition-1);
		}
		
		if(Input.GetKeyDown(KeyCode.RightArrow) && currentPosition<getLastPanelIndex() && !showingCredits) 
		{
			// GOTO AUTHORIZED NEXT PANEL
			gotoPanel(currentPosition+1);
		}
		
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			// GOTO AUTHORIZED PREVIOUS PANEL
			if(currentPosition>1 && !showingCredits) 
			{
				gotoPanel(currentPosition-1);
			}
			// Close credits panel
			else if(showingCredits)
			{
				cameraScript.StopShowingCredits();
			}
			// quit the game
			else
			{
				quitYesNo.ShowQuitConfirmMessage();
			}
		}
		
		// The menu key opens options only from the main panel.
		if(Input.GetKeyDown(KeyCode.Menu) && !showingCredits && currentPosition==1) 
		{
			gotoPanel(optionsPanelPrefab);
		}
		
	}
	
	// query the panel array for the last used panel index
	public int getLastPanelIndex()
	{
		for(int i = panelArray.Length-1 ; i >=0 ; i--)
		{
			if(panelArray[i]!=null)
				return i;
		}
		return -1;
	}
	
	// returns -1 if not found
	public int getPanelIndex(MenuPanel prefab)
	{
		for(int i = 0 ; i < panelArray.Length ; i++)
		{
			if(panelArray[i]!=null && panelArray[i].name==prefab.name)
				return i;
		}
		return -1;
	}
	
	// add a new panel after the last one
	public void addPanel(MenuPanel panelPrefab)
	{
		addPanel(panelPrefab,getLastPanelIndex()+1);
	}
	
	// position: index of the position where to place the new panel in the panel array
	// size of panel array should be updated along with this function 
	private void addPanel(MenuPanel panelPrefab,int position)
	{
		// check if panel already exists, if yes replace it
		if(panelArray[position]!=null)
			Destroy(panelArray[position].gameObject);
			
		// create the new panel
		MenuPanel newPanel = (MenuPanel)Instantiate(panelPrefab, new Vector3(position*22+11f*(1f-panelPrefab.transform.localScale.x),2f*(1f-panelPrefab.transform.localScale.y),0f), Quaternion.identity);
		newPanel.transform.parent=transform;
		newPanel.Initialize(this);
		panelArray[position]=newPanel;

		// audjst the state of the mode panel if relevant
		if(panelPrefab==modePanelPrefab)
		{
			if(PlayerPrefs.GetString("GAME_MODE")=="GAME_MODE_CUSTOM")
				SetButtonStyle("Button_Mode_Custom",ButtonStyle.Active);
			else if(PlayerPrefs.GetString("GAME_MODE")=="GAME_MODE_DEATHMATCH")
				SetButtonStyle("Button_Mode_DeathMatch",ButtonStyle.Active);
			else if(PlayerPrefs.GetString("GAME_MODE")=="GAME_MODE_CARROTHUNT")
				SetButtonStyle("Button_Mode_CarrotHunt",ButtonStyle.Active);
			else
				SetButtonStyle("Button_Mode_Survival",ButtonStyle.Active);
		}
		
		// update the state of the custom panel if relevant
		if(panelPrefab==customPanelPrefab)
		{
			if(PlayerPrefs.GetString("CUSTOM_GAME_MODE")=="GAME_MODE_DEATHMATCH")
				deathMatchCustom();
			else if(PlayerPrefs.GetString("CUSTOM_GAME_MODE")=="GAME_MODE_CARROTHUNT")
				carrotHuntCustom();
			else
				survivalCustom();
		}
		
		// update the map icons if the map panel was added
		if(panelPrefab==mapPanelPrefab)
			needToUpdateMapIcons=2; // because of the beginning of the game where the camera is not at the right position
	}
	
	// call this when you insert a panel between two existing ones 
	public void insertPanel(MenuPanel newPanelPrefab,MenuPanel predPanel)
	{
		for(int i = 0 ; i < panelArray.Length ; i++)
		{
			if(panelArray[i]!=null && panelArray[i].name==predPanel.name)
			{
				// shift the subsequent panels off to the right
				for(int j=panelArray.Length-1 ; j>=i+1 ; j--)
				{
					shiftPanel(1,j);
				}
				addPanel(newPanelPrefab,i+1);
				return;
			}
		}
		// if predPanel was not found, add it at the end of the panel array
		addPanel(newPanelPrefab);
	}
	
	// position: index of the panel to be removed, returns false if nothing is to be removed at this position
	public bool removePanel(int position)
	{
		if(panelArray[position]==null)
			return false;
			
		Destroy(panelArray[position].gameObject);
		panelArray[position]=null;

		// shift the subsequent panels to fill the gap
		for(int i=position+1 ; i<panelArray.Length-1 ; i++)
		{
			shiftPanel(-1,i);
		}
		panelArray[panelArray.Length-1]=null;
		return true;
	}
	
	// find and remove a panel with given prefab
	public bool removePanel(MenuPanel panelPrefab)
	{		
		for(int i=0 ; i<panelArray.Length ; i++)
		{
			if(panelArray[i]!=null && panelArray[i].name==panelPrefab.name)
			{
				removePanel(i);
				return true;
			}
		}
		
		return false;
	}
	
	// shift a single panel horizontally
	public void shiftPanel(int shift,int position)
	{
		if(panelArray[position]!=null)
		{
			panelArray[position].transform.Translate(new Vector3(shift*22,0,0));
			// The target slot, if used, is destroyed, so a shift never leaves two panels sharing
			// an index.
			if(panelArray[position+shift]!=null)
				Destroy(panelArray[position+shift].gameObject);
			panelArray[position+shift]=panelArray[position];
			panelArray[position]=null;
		}
	}
	
	// removes all panels from the menu except the main panel
	public void clearMenu() 
	{
		// Starts at 2, keeping slot 1, the main panel.
		for(int i=2 ; i<panelArray.Length ; i++)
		{
			if(panelArray[i]!=null)
			{
				Destroy(panelArray[i].gameObject);
				panelArray[i]=null;
			}
		}
	}
	
	// goto given panel, or to the end of panel list if not already inside
	public void gotoPanel(MenuPanel panelPrefab)
	{
		// A panel already in the array is reused by name; only a missing one is added at the end.
		for(int i=0 ; i<panelArray.Length ; i++)
		{
			if(panelArray[i]!=null && panelArray[i].name==panelPrefab.name)
			{
				gotoPanel(i);
				return;
			}
		}
		addPanel(panelPrefab);
		// goto last panel
		gotoPanel(getLastPanelIndex());
	}
	
	// position : index of the position where to go (horizontal movement)
	public void gotoPanel(int position)
	{
		// An empty slot is ignored, leaving the current position unchanged.
		if(panelArray[position]==null)
			return;
		currentPosition=position;

		// Entering the online panel clears the host list's blacklist.
		if(panelArray[position].name==onlinePanelPrefab.name)
		{
			GameObject.Find("HostList").GetComponent<HostScrollList>().ClearBlackList();
		}
	}
	
	
	/***************************************************/
	/* Manage banners */

	// set the banner's buttons color depending on current position
	public void highlightBanner()
	{
		if(currentBanner==null)
			return;
			
		// Converts the camera x back into a panel index using the same 22-unit spacing and 11-unit
		// offset as addPanel, so a camera at x=55 gives 2.0 and only panel 2 is lit.
		float cameraX=(cam.position.x-11)/22;

		for(int i=1 ; i<panelArray.Length ; i++)
		{	
			if(panelArray[i]!=null)
			{
				Material mat;
				// check if the panel at hand is a match for one of the icons on the banner
				if(panelArray[i].name==mainPanelPrefab.name)
				{
					mat=currentBanner.transform.Find("Button_Banner_Main").GetComponent<Renderer>().material;
				}
				else if(panelArray[i].name==modePanelPrefab.name)
				{
					mat=currentBanner.transform.Find("Button_Banner_Mode").GetComponent<Renderer>().material;
				}
				else if(panelArray[i].name==customPanelPrefab.name)
				{
					mat=currentBanner.transform.Find("Button_Banner_Custom").GetComponent<Renderer>().material;
				}
				else if(panelArray[i].name==mapPanelPrefab.name)
				{
					mat=currentBanner.transform.Find("Button_Banner_Map").GetComponent<Renderer>().material;
				}
				else if(panelArray[i].name==summaryPanelPrefab.name)
				{
					mat=currentBanner.transform.Find("Button_Banner_Summary").GetComponent<Renderer>().material;
				}
				else if(panelArray[i].name==optionsPanelPrefab.name)
				{
					mat=currentBanner.transform.Find("Button_Banner_Options").GetComponent<Renderer>().material;
				}
				else if(panelArray[i].name==onlinePanelPrefab.name)
				{
					mat=currentBanner.transform.Find("Button_Banner_Online").GetComponent<Renderer>().material;
				}
				else
					mat=null;
					
				if(mat!=null)
				{
					// A panel counts as current only while the camera is within half a panel of
					// it; with cameraX=2.3, panel 2 is active and panels 1 and 3 are inactive.
					if(i<=cameraX-0.5f || i>=cameraX+0.5f)
					{
						SetColor(mat,Parameters.colorIconInactive, Parameters.colorIconInactive, Parameters.colorBlendIcon);
					}
					else
					{
						SetColor(mat,Parameters.colorIconActive, Parameters.colorIconActive, Parameters.colorBlendIcon);
					}
				}
			}
		}
	}
	
	public void setBanner(MenuPanel bannerPrefab)
	{
		// Asking for the banner already shown does nothing.
		if(bannerPrefab!=null && currentBanner!=null && bannerPrefab.name==currentBanner.name)
			return;
		//Radio button
		if(currentBanner!=null)
		{
			// With no new banner, the old one is destroyed only after the camera move takes place;
			// a replacement destroys it at once.
			if(bannerPrefab==null)
			{
				Destroy(currentBanner.gameObject,((MenuCameraScript)cam.GetComponent(typeof(MenuCameraScript))).getMoveDuration());
			}
			else
			{
				Destroy(currentBanner.gameObject);
				currentBanner=null;
			}
		}
		if(bannerPrefab!=null)
		{
			// On the main panel the banner sits in the world at x=44, slot 2; elsewhere it rides
			// with the camera, offset by 11 to its left.
			if(currentPosition==1)
			{
				// ... needs instantiation
				MenuPanel newBanner = (MenuPanel)Instantiate(bannerPrefab, new Vector3(44,0,0), Quaternion.identity);
				newBanner.transform.parent=transform;
				
				newBanner.Initialize(this);
				currentBanner=newBanner;
			}
			else
			{
				MenuPanel newBanner = (MenuPanel)Instantiate(bannerPrefab, new Vector3(cam.transform.position.x-11f,0,0), Quaternion.identity);
				newBanner.Initialize(this);
				newBanner.transform.parent=cam.transform;
		
				currentBanner=newBanner;
			}
		}
	}
	
	// make the current banner be antimated by the camera
	public void attachBannerToCamera()
	{
		if(currentBanner!=null)
		{
			// reset the position of the banner
			currentBanner.transform.Translate(new Vector3(cam.transform.position.x-11f-currentBanner.transform.position.x,0,0));
		
			//set the parent
			currentBanner.transform.parent=cam.transform;
		}
	}
	// detach the current banner from the camera and animate it from the current position to the desired position
	public void attachBannerToWorld()
	{
		if(currentBanner!=null)
		{
			// set the objects parent
			currentBanner.transform.parent=transform;
			
			//animate to next banner to the original position
			currentBanner.transform.Translate(new Vector3(44-currentBanner.transform.position.x,0,0));
		}
	}
	
	
	// put the menu layout in the "Profile", "Create", "Custom", "Join" or "Custom after join" state corresponding to more adapted choice of panels and panel order 
	public void updateMenuLayout(MenuLayout menuType)
	{
		// Asking for the current layout again does nothing, so panels are not rebuilt.
		if(menuType==currentMenuLayout)
			return;
		switch(menuType)
		{
			case MenuLayout.Profile : // Main panel , Options panel, profile banner
				{
					clearMenu();
					addPanel(optionsPanelPrefab);
					setBanner(bannerProfile);
				}
				break;
			case MenuLayout.Preset : // Main panel , Mode panel, Map panel, Summary panel, ... or with "Custom" button
				{
					// Create
					if(currentMenuLayout==MenuLayout.Custom)
					{
						// if previous BANNER was custom
						setBanner(bannerCreate);
						removePanel(customPanelPrefab);
					}
					else
					{
						// else
						clearMenu();
						addPanel(modePanelPrefab);
						addPanel(mapPanelPrefab);
						addPanel(summaryPanelPrefab);
						setBanner(bannerCreate);
					}
					
				}
				break;
			case MenuLayout.Custom : // Main panel , Mode panel, Custom panel, Map panel, Summary panel , ... or with "Create" button
				{
					// Custom
					if(currentMenuLayout==MenuLayout.Preset)
					{
						// if previous pannel was "Create"
						setBanner(bannerCustom);
						insertPanel(customPanelPrefab,modePanelPrefab);
					}
					else
					{
						// else
						clearMenu();
						addPanel(modePanelPrefab);
						addPanel(customPanelPrefab);
						addPanel(mapPanelPrefab);
						addPanel(summaryPanelPrefab);
						setBanner(bannerCustom);
					}
				}
				break;
			case MenuLayout.Join : // Main panel , Online panel
				{
					clearMenu();
					addPanel(onlinePanelPrefab);
					setBanner(bannerJoin);
				}
				break;
			case MenuLayout.CustomAfterJoin : // Online panel , Custom panel, Map panel, Summary panel
				{
					// Adds the online panel only when slot 2 is empty, then appends the create
					// panels after it.
					if(panelArray[2]==null)
						addPanel(onlinePanelPrefab);
					addPanel(customPanelPrefab);
					addPanel(mapPanelPrefab);
					addPanel(summaryPanelPrefab);
					setBanner(bannerCustomAfterJoin);
				}
				break;
			default:
				Debug.LogError("Menu layout : "+menuType);
				break;
		}
		// The new layout is stored after the switch, because the cases above compare against the
		// old one.
		currentMenuLayout=menuType;
	}
	
	
	// called everytime a button panel is touched
	public void disableAllButtons()
	{
		buttonsEnabled=false;
	}
	
	// called everytime the camera is at rest
	public void enableAllButtons()
	{
		buttonsEnabled=true;
	}
	
	public void updateSummaryPanel()
	{
		// update the summary panel text if is created
		GameObject summaryPanel=GameObject.Find(summaryPanelPrefab.name);
		if(summaryPanel!=null)
		{
			// In custom mode the submode decides the game type; an unknown value counts as
			// survival.
			ActualGame.GameMode mode=PlayerPrefs.GetString("GAME_MODE")=="GAME_MODE_CUSTOM"?
											(PlayerPrefs.GetString("CUSTOM_GAME_MODE")=="GAME_MODE_DEATHMATCH"?ActualGame.GameMode.DeathMatch:
											 PlayerPrefs.GetString("CUSTOM_GAME_MODE")=="GAME_MODE_CARROTHUNT"?ActualGame.GameMode.CarrotHunt:
											 ActualGame.GameMode.Survival):
											(PlayerPrefs.GetString("GAME_MODE")=="GAME_MODE_DEATHMATCH"?ActualGame.GameMode.DeathMatch:
											 PlayerPrefs.GetString("GAME_MODE")=="GAME_MODE_CARROTHUNT"?ActualGame.GameMode.CarrotHunt:
											 ActualGame.GameMode.Survival);
			
			summaryPanel.transform.FindChild("Summary_Icon_AI").gameObject.SetActiveRecursively(mode!=ActualGame.GameMode.Survival);
			summaryPanel.transform.FindChild("GuestLabel").gameObject.SetActiveRecursively(mode!=ActualGame.GameMode.Survival);
			
			summaryPanel.transform.FindChild("Summary_Icon_Kills").gameObject.SetActiveRecursively(mode==ActualGame.GameMode.DeathMatch);
			
			summaryPanel.transform.FindChild("LocalLabel").gameObject.SetActiveRecursively(true);
			summaryPanel.transform.FindChild("Summary_Icon_Player").gameObject.SetActiveRecursively(true);
			
			summaryPanel.transform.FindChild("Summary_Tickbox_Public").gameObject.SetActiveRecursively(mode!=ActualGame.GameMode.Survival);
			summaryPanel.transform.FindChild("Summary_Public").gameObject.SetActiveRecursively(mode!=ActualGame.GameMode.Survival);
			
			summaryPanel.transform.FindChild("Summary_Icon_Time").gameObject.SetActiveRecursively(mode!=ActualGame.GameMode.Survival);
			
			summaryPanel.transform.FindChild("Summary_Icon_Record").gameObject.SetActiveRecursively(mode==ActualGame.GameMode.Survival);
			
			
			if(mode==ActualGame.GameMode.DeathMatch)
			{
				// Preset games show fixed values: 2 bots, 10 kills, 3 minutes, 3 guests and 1
				// local player.
				summaryPanel.transform.FindChild("Summary_Value_NbAI").GetComponent<TextDisplayer>().setIntValue(PlayerPrefs.GetString("GAME_MODE")=="GAME_MODE_CUSTOM"?PlayerPrefs.GetInt("CUSTOM_DM_BOT_COUNT"):2);
				summaryPanel.transform.FindChild("Summary_Value_NbAI").gameObject.SetActiveRecursively(true);
	
				summaryPanel.transform.FindChild("Summary_Value_NbKills").GetComponent<TextDisplayer>().setIntValue(PlayerPrefs.GetString("GAME_MODE")=="GAME_MODE_CUSTOM"?PlayerPrefs.GetInt("CUSTOM_DM_KILL_COUNT"):10);
				summaryPanel.transform.FindChild("Summary_Value_NbKills").gameObject.SetActiveRecursively(true);
	
				summaryPanel.transform.FindChild("Summary_Value_TimeLimit").GetComponent<TextDisplayer>().setValue((PlayerPrefs.GetString("GAME_MODE")=="GAME_MODE_CUSTOM"?PlayerPrefs.GetInt("CUSTOM_DM_TIME_LIMIT"):3)+"'");
				summaryPanel.transform.FindChild("Summary_Value_TimeLimit").gameObject.SetActiveRecursively(true);
	
				summaryPanel.transform.FindChild("Summary_Value_SurvivalRecord").gameObject.SetActiveRecursively(false);
			}
			else if(mode==ActualGame.GameMode.CarrotHunt)
			{
				summaryPanel.transform.FindChild("Summary_Value_NbAI").GetComponent<TextDisplayer>().setIntValue(PlayerPrefs.GetString("GAME_MODE")=="GAME_MODE_CUSTOM"?PlayerPrefs.GetInt("CUSTOM_CH_BOT_COUNT"):2);
				summaryPanel.transform.FindChild("Summary_Value_NbAI").gameObject.SetActiveRecursively(true);
	
				summaryPanel.transform.FindChild("Summary_Value_NbKills").gameObject.SetActiveRecursively(false);
	
				summaryPanel.transform.FindChild("Summary_Value_TimeLimit").GetComponent<TextDisplayer>().setValue((PlayerPrefs.GetString("GAME_MODE")=="GAME_MODE_CUSTOM"?PlayerPrefs.GetInt("CUSTOM_CH_TIME_LIMIT"):3)+"'");
				summaryPanel.transform.FindChild("Summary_Value_TimeLimit").gameObject.SetActiveRecursively(true);
	
				summaryPanel.transform.FindChild("Summary_Value_SurvivalRecord").gameObject.SetActiveRecursively(false);
			}
			else
			{
				summaryPanel.transform.FindChild("Summary_Value_NbAI").gameObject.SetActiveRecursively(false);
	
				summaryPanel.transform.FindChild("Summary_Value_NbKills").gameObject.SetActiveRecursively(false);
	
				summaryPanel.transform.FindChild("Summary_Value_TimeLimit").gameObject.SetActiveRecursively(false);
				
				// The survival record is looked up per map by adding the saved map key to the
				// record key.
				summaryPanel.transform.FindChild("Summary_Value_SurvivalRecord").GetComponent<TextDisplayer>().setIntValue(Achievements.RetrieveInteger("ACH_SURVIVAL_RECORD"+PlayerPrefs.GetString("MAP")));
				summaryPanel.transform.FindChild("Summary_Value_SurvivalRecord").gameObject.SetActiveRecursively(true);
			}

			summaryPanel.transform.FindChild("Summary_Value_NbGuests").GetComponent<TextDisplayer>().setIntValue(PlayerPrefs.GetString("GAME_MODE")=="GAME_MODE_CUSTOM"?PlayerPrefs.GetInt("CUSTOM_GUEST_COUNT"):3);
			summaryPanel.transform.FindChild("Summary_Value_NbGuests").gameObject.SetActiveRecursively(mode!=ActualGame.GameMode.Survival);

			summaryPanel.transform.FindChild("Summary_Value_NbLocalPlayers").GetComponent<TextDisplayer>().setIntValue(PlayerPrefs.GetString("GAME_MODE")=="GAME_MODE_CUSTOM"?PlayerPrefs.GetInt("CUSTOM_LOCAL_COUNT"):1);
			summaryPanel.transform.FindChild("Summary_Value_NbLocalPlayers").gameObject.SetActiveRecursively(true);
			
			summaryPanel.transform.FindChild("Summary_Tickbox_Public").GetComponent<PackedSprite>().PlayAnim(PlayerPrefs.GetString("GAME_MODE")=="GAME_MODE_CARROTHUNT" || PlayerPrefs.GetString("GAME_MODE")=="GAME_MODE_DEATHMATCH" || (PlayerPrefs.GetString("GAME_MODE")=="GAME_MODE_CUSTOM" && PlayerPrefs.GetInt("CUSTOM_PUBLIC_GAME")==1)?"On":"Off");
			summaryPanel.transform.FindChild("Summary_Tickbox_Public").gameObject.SetActiveRecursively(mode!=ActualGame.GameMode.Survival);

			if(PlayerPrefs.GetString("MAP")=="MAP_SPRING")
				summaryPanel.transform.FindChild("Summary_Map").GetComponent<PackedSprite>().PlayAnim("Spring");
			else if(PlayerPrefs.GetString("MAP")=="MAP_SUMMER")
				summaryPanel.transform.FindChild("Summary_Map").GetComponent<PackedSprite>().PlayAnim("Summer");
			else if(PlayerPrefs.GetString("MAP")=="MAP_FALL")
				summaryPanel.transform.FindChild("Summary_Map").GetComponent<PackedSprite>().PlayAnim("Fall");
			else if(PlayerPrefs.GetString("MAP")=="MAP_WINTER")
				summaryPanel.transform.FindChild("Summary_Map").GetComponent<PackedSprite>().PlayAnim("Winter");



			// The mode button gets 1, 2 or 3 for deathmatch, carrot hunt or survival.
			summaryPanel.transform.FindChild("Summary_Mode").GetComponent<Button>()._r=(mode==ActualGame.GameMode.DeathMatch)?1:(mode==ActualGame.GameMode.CarrotHunt)?2:3;
		}
	}
	
	public void playClickSound()
	{
		if(clickSound && FXSoundOn)
			clickSound.Play();
	}
	
	public void SetColor(Material material, Color fg, Color bg, float blending)
	{
		material.SetColor ("_Color",fg);
		material.SetColor ("_BGColor",bg);
		material.SetFloat ("_blend",blending);
	}

	// update the text field to allow the player to enter text
	protected void FocusOnTextField()
	{	
		if(Application.platform==RuntimePlatform.OSXWebPlayer ||
			Application.platform==RuntimePlatform.OSXEditor ||
			Application.platform==RuntimePlatform.WindowsEditor ||
			Application.platform==RuntimePlatform.WindowsWebPlayer 
		)
		{
			// Focuses the name field only while the options panel is the current panel at index 2.
			if(currentPosition==2 && panelArray[2]!=null && panelArray[2].name==optionsPanelPrefab.name)
			{
				UITextField textField=GameObject.Find("TextField_Name").GetComponent<UITextField>();
				uiManager.FocusObject=textField;
			}
		}
	}
	
	public override void OnMusicDownloaded()
	{
		musicGameObject.clip=MusicStreamer.mainTheme;		
		// The clip is set even when music is off, so it is ready if music is turned back on.
		if(musicOn)
			musicGameObject.Play();
	}
}

/*
 * Wires the child controls of one menu panel or breadcrumb banner to StartMenu callbacks, choosing
 * the set by the GameObject's name. Initialize first cuts any suffix starting at "(", then
 * switches on the result. Controls get their start values from PlayerPrefs. The platform decides
 * whether some controls are offered, and MyTapjoy.isUpgraded decides which group of controls stays
 * usable and whether an upgrade button is live. Each child is found by name, so a renamed child
 * makes Find return null and the GetComponent call on it throws.
 */
using UnityEngine;

public class MenuPanel : MonoBehaviour {
		public void Initialize(StartMenu menu) {
			
			// Custom
			if (name.Contains("("))
			{
				name = name.Substring(0, name.IndexOf('('));
			}
			
			switch(name) {
				
				
			/*
			 * Main panel
			 */
			case "MainPanel":
				
				transform.Find("Button_Main_CreateGame").GetComponent<ButtonSprite>().Initialize(menu, menu.CreateGame);
				transform.Find("Button_Main_JoinGame").GetComponent<ButtonSprite>().Initialize(menu, menu.LoadJoinGamePanel);
				transform.Find("Button_Main_Profile").GetComponent<ButtonSprite>().Initialize(menu, menu.Profile);
				transform.Find("Button_Main_Credits").GetComponent<ButtonSprite>().Initialize(menu, menu.ShowCredits);
				
				// On the web players and the Linux player this button only gets the disabled style
				// and no callback, so pressing it does nothing.
				if (Application.platform == RuntimePlatform.OSXWebPlayer ||
				    Application.platform == RuntimePlatform.WindowsWebPlayer ||
				    Application.platform == RuntimePlatform.LinuxPlayer)
				{
					// OpenFeint is not available
					transform.Find("Button_Main_OpenFeint").GetComponent<ButtonSprite>().SetStyle(StartMenu.ButtonStyle.Disabled);
				}
				else
				{
					transform.Find("Button_Main_OpenFeint").GetComponent<ButtonSprite>().Initialize(menu, menu.LoadOpenFeintPanel);
				}
				
				
				// Exactly one of Top_Locked and Top_Unlocked stays active; only in the
				// not-upgraded case is the upgrade button under Top_Locked wired.
				if (!MyTapjoy.isUpgraded)
				{
					transform.Find("Top_Locked").Find("Button_Main_Upgrade").GetComponent<ButtonSprite>().Initialize(menu, menu.LoadUpgradePage);
					transform.Find("Top_Unlocked").gameObject.SetActiveRecursively(false);
				}
				else
				{
					transform.Find("Top_Locked").gameObject.SetActiveRecursively(false);
				}
				break;
				
			/*
			 * Options panel
			 */
			case "OptionsPanel":
				
				// A box is ticked only when the stored value is 1; a missing key reads as 0, so it
				// starts unticked.
				transform.Find("Button_Options_MusicOnOff").GetComponent<TickBoxSprite>().Initialize(menu, PlayerPrefs.GetInt("MUSIC")==1, menu.toggleMusic);
				transform.Find("Button_Options_FXSoundOnOff").GetComponent<TickBoxSprite>().Initialize(menu, PlayerPrefs.GetInt("FX_SOUND")==1, menu.toggleFXSound);
				transform.Find("Button_Options_Gore").GetComponent<TickBoxSprite>().Initialize(menu, PlayerPrefs.GetInt("GORE")==1, menu.toggleGore);
				
				if (Application.platform == RuntimePlatform.OSXWebPlayer ||
				    Application.platform == RuntimePlatform.WindowsWebPlayer ||
				    Application.platform == RuntimePlatform.LinuxPlayer)
				{
					// Keyboard only, as there could be no accelerometer
					transform.Find("Button_Options_Controls").GetComponent<RotateButtonSprite>().Initialize(menu, new string[]{"Arrows"}, 0, null);
					transform.Find("Button_Options_Controls").GetComponent<RotateButtonSprite>().EnableAndSetStyle(false);
				}
				else
				{
					// Index 1 ("Arrows") only for that exact stored string; any other value, or a
					// missing key read as an empty string, gives index 0 ("Joystick").
					transform.Find("Button_Options_Controls").GetComponent<RotateButtonSprite>().Initialize(menu, new string[]{"Joystick", "Arrows"}, PlayerPrefs.GetString("CONTROLS")=="CONTROLS_ARROWS_LEFT" ? 1 : 0, menu.toggleControls);
				}
				
				transform.Find("Button_Options_Validate").GetComponent<ButtonSprite>().Initialize(menu, menu.goToMain);
				break;
				
				
			/*
			 * Mode panel
			 */
			case "ModePanel":	
				
				transform.Find("Button_Mode_DeathMatch").GetComponent<ButtonSprite>().Initialize(menu, menu.deathMatchPreset);
				transform.Find("Button_Mode_CarrotHunt").GetComponent<ButtonSprite>().Initialize(menu, menu.carrotHuntPreset);
				transform.Find("Button_Mode_Survival").GetComponent<ButtonSprite>().Initialize(menu, menu.survivalPreset);
				transform.Find("Button_Mode_Custom").GetComponent<ButtonSprite>().Initialize(menu, menu.custom);
				transform.Find("Button_Info").GetComponent<ButtonSprite>().Initialize(menu, menu.ShowModeHelp);
				break;

				
			/*
			 * Custom panel
			 */
			case "CustomPanel":
				
				// The three mode selectors use the Button component, not ButtonSprite, so a prefab
				// change must keep that component on them.
				transform.Find("Button_Custom_Deathmatch").GetComponent<Button>().Initialize(menu, menu.deathMatchCustom);
				transform.Find("Button_Custom_CarrotHunt").GetComponent<Button>().Initialize(menu, menu.carrotHuntCustom);
				transform.Find("Button_Custom_Survival").GetComponent<Button>().Initialize(menu, menu.survivalCustom);
				transform.Find("Button_Custom_Validate").GetComponent<ButtonSprite>().Initialize(menu, menu.customValidate);
				
				// Each numerical control gets its allowed values, the stored value, a suffix shown
				// after the number and a change callback; the kill count has no suffix.
				transform.Find("NumericalButton_Custom_NbKills").GetComponent<NumericalButton>().Initialize(menu, new int[]{5, 10, 20, 40, 80}, PlayerPrefs.GetInt("CUSTOM_DM_KILL_COUNT"), string.Empty, menu.changeCustomNbKills);
				// The duration uses the deathmatch key only when the stored mode is exactly
				// "GAME_MODE_DEATHMATCH"; any other mode, or none, reads the carrot-hunt key, and
				// "'" is its suffix.
				transform.Find("NumericalButton_Custom_Duration").GetComponent<NumericalButton>().Initialize(menu, new int[]{1, 2, 3, 4, 5, 10, 20}, PlayerPrefs.GetString("CUSTOM_GAME_MODE") == "GAME_MODE_DEATHMATCH" ? PlayerPrefs.GetInt("CUSTOM_DM_TIME_LIMIT") : PlayerPrefs.GetInt("CUSTOM_CH_TIME_LIMIT"), "'", menu.changeGameDuration);
				transform.Find("NumericalButton_Custom_NbGuestPlayers").GetComponent<NumericalButton>().Initialize(menu, new int[]{0, 1, 2, 3}, PlayerPrefs.GetInt("CUSTOM_GUEST_COUNT"), string.Empty, menu.changeCustomGuestPlayers);
				transform.Find("NumericalButton_Custom_NbLocalPlayers").GetComponent<NumericalButton>().Initialize(menu, new int[]{1, 2}, PlayerPrefs.GetInt("CUSTOM_LOCAL_COUNT"), string.Empty, menu.changeCustomLocalPlayers);
				transform.Find("NumericalButton_Custom_NbAIPlayers").GetComponent<NumericalButton>().Initialize(menu, new int[]{0, 1, 2, 3, 4}, PlayerPrefs.GetString("CUSTOM_GAME_MODE") == "GAME_MODE_DEATHMATCH" ? PlayerPrefs.GetInt("CUSTOM_DM_BOT_COUNT") : PlayerPrefs.GetInt("CUSTOM_CH_BOT_COUNT"), string.Empty, menu.changeAICount);
				// Stored levels count from 1 but the rotate button takes an index from 0: level 1
				// gives "Easy", level 3 gives "Hard".
				transform.Find("Button_Custom_Difficulty").GetComponent<RotateButtonSprite>().Initialize(menu, new string[]{"Easy", "Medium", "Hard"}, (PlayerPrefs.GetString("CUSTOM_GAME_MODE") == "GAME_MODE_DEATHMATCH" ? PlayerPrefs.GetInt("CUSTOM_DM_BOT_LEVEL") : PlayerPrefs.GetInt("CUSTOM_CH_BOT_LEVEL")) - 1, menu.changeAILevel);
				transform.Find("Button_Custom_PublicOnOff").GetComponent<TickBoxSprite>().Initialize(menu, PlayerPrefs.GetInt("CUSTOM_PUBLIC_GAME")==1, menu.changePublicGame);
				
				transform.Find("Button_Info").GetComponent<ButtonSprite>().Initialize(menu, menu.ShowCustomHelp);
				
				// The controls are initialized above and then disabled here, so they still show
				// the stored values but cannot be changed until the upgrade.
				if (!MyTapjoy.isUpgraded)
				{
					transform.Find("Button_Custom_Deathmatch").GetComponent<Button>().EnableAndSetStyle(false);
					transform.Find("Button_Custom_CarrotHunt").GetComponent<Button>().EnableAndSetStyle(false);
					transform.Find("Button_Custom_Survival").GetComponent<Button>().EnableAndSetStyle(false);
					transform.Find("Button_Custom_Validate").GetComponent<ButtonSprite>().EnableAndSetStyle(false);
					
					transform.Find("NumericalButton_Custom_NbKills").GetComponent<NumericalButton>().EnableAndSetStyle(false);
					transform.Find("NumericalButton_Custom_Duration").GetComponent<NumericalButton>().EnableAndSetStyle(false);
					transform.Find("NumericalButton_Custom_NbGuestPlayers").GetComponent<NumericalButton>().EnableAndSetStyle(false);
					transform.Find("NumericalButton_Custom_NbLocalPlayers").GetComponent<NumericalButton>().EnableAndSetStyle(false);
					transform.Find("NumericalButton_Custom_NbAIPlayers").GetComponent<NumericalButton>().EnableAndSetStyle(false);
					transform.Find("Button_Custom_Difficulty").GetComponent<RotateButtonSprite>().EnableAndSetStyle(false);
					transform.Find("Button_Custom_PublicOnOff").GetComponent<TickBoxSprite>().EnableAndSetStyle(false);
					
					transform.Find("Button_Custom_Upgrade").GetComponent<ButtonSprite>().Initialize(menu, menu.LoadUpgradePage);
				}
				else
				{
					// When upgraded, the upgrade button is both disabled and deactivated, so it is
					// neither pressable nor visible.
					transform.Find("Button_Custom_Upgrade").GetComponent<ButtonSprite>().EnableAndSetStyle(false);
					transform.Find("Button_Custom_Upgrade").GetComponent<ButtonSprite>().gameObject.active = false;
				}
				break;
				
			/*
			 * Map panel
			 */
			case "MapPanel":
				
				transform.Find("Button_Map_Spring").GetComponent<ButtonSprite>().Initialize(menu, menu.springMap);
				transform.Find("Button_Map_Fall").GetComponent<ButtonSprite>().Initialize(menu, menu.fallMap);
				transform.Find("Button_Map_Summer").GetComponent<ButtonSprite>().Initialize(menu, menu.summerMap);
				transform.Find("Button_Map_Winter").GetComponent<ButtonSprite>().Initialize(menu, menu.winterMap);
				break;
				
			/*
			 * Summary panel
			 */
			case "SummaryPanel":	
				
				// Every summary value starts at 0; only the play button has a callback.
				transform.Find("Summary_Play").GetComponent<ButtonSprite>().Initialize(menu, menu.LaunchGame);
				
				transform.Find("Summary_Value_NbAI").GetComponent<TextDisplayer>().Initialize(menu, 0);
				transform.Find("Summary_Value_NbGuests").GetComponent<TextDisplayer>().Initialize(menu, 0);
				transform.Find("Summary_Value_NbKills").GetComponent<TextDisplayer>().Initialize(menu, 0);
				transform.Find("Summary_Value_NbLocalPlayers").GetComponent<TextDisplayer>().Initialize(menu, 0);
				transform.Find("Summary_Value_TimeLimit").GetComponent<TextDisplayer>().Initialize(menu, 0);
				
				transform.Find("Summary_Value_SurvivalRecord").GetComponent<TextDisplayer>().Initialize(menu, 0);
				
				break;
				
				
			/*
			 * Online panel
			 */
			case "OnlinePanel":
				
				// The host list gets the menu reference only; its contents are filled elsewhere.
				transform.Find("HostList").GetComponent<HostScrollList>().Initialize(menu);
				transform.Find("Button_Info").GetComponent<ButtonSprite>().Initialize(menu, menu.ShowJoinHelp);
				break;
				
			/*
			 * Profile banner
			 */
			case "BannerProfile":
				
				transform.Find("Button_Banner_Main").GetComponent<Button>().Initialize(menu, menu.goToMain);
				transform.Find("Button_Banner_Options").GetComponent<Button>().Initialize(menu, menu.goToOptions);
				break;
				
			/*
			 * Create banner
			 */
			case "BannerCreate":
				
				transform.Find("Button_Banner_Main").GetComponent<Button>().Initialize(menu, menu.goToMain);
				transform.Find("Button_Banner_Mode").GetComponent<Button>().Initialize(menu, menu.goToMode);
				transform.Find("Button_Banner_Map").GetComponent<Button>().Initialize(menu, menu.goToMap);
				transform.Find("Button_Banner_Summary").GetComponent<Button>().Initialize(menu, menu.goToSummary);
				break;
				
			/*
			 * Create custom banner
			 */
			case "BannerCustom":
				
				transform.Find("Button_Banner_Main").GetComponent<Button>().Initialize(menu, menu.goToMain);
				transform.Find("Button_Banner_Mode").GetComponent<Button>().Initialize(menu, menu.goToMode);
				transform.Find("Button_Banner_Custom").GetComponent<Button>().Initialize(menu, menu.goToCustom);
				transform.Find("Button_Banner_Map").GetComponent<Button>().Initialize(menu, menu.goToMap);
				transform.Find("Button_Banner_Summary").GetComponent<Button>().Initialize(menu, menu.goToSummary);
				break;
				
			/*
			 * Join banner
			 */
			case "BannerJoin":
				
				transform.Find("Button_Banner_Main").GetComponent<Button>().Initialize(menu, menu.goToMain);
				transform.Find("Button_Banner_Online").GetComponent<Button>().Initialize(menu, menu.goToJoin);
				break;
				
			/*
			 * Join custom banner
			 */
			case "BannerCreateAfterJoin":
				
				transform.Find("Button_Banner_Main").GetComponent<Button>().Initialize(menu, menu.goToMain);
				transform.Find("Button_Banner_Online").GetComponent<Button>().Initialize(menu, menu.goToJoin);
				transform.Find("Button_Banner_Custom").GetComponent<Button>().Initialize(menu, menu.goToCustom);
				transform.Find("Button_Banner_Map").GetComponent<Button>().Initialize(menu, menu.goToMap);
				transform.Find("Button_Banner_Summary").GetComponent<Button>().Initialize(menu, menu.goToSummary);
				break;
			
				
			// An unknown name wires nothing; the name is logged as an error so the missing case
			// shows up.
			default:
				Debug.LogError(name);
				break;
			}
		}
}

/*
 * Holds shared constants and static values: network and game defaults, timing delays, and the
 * tint, outline and blend values for UI sprites in text, inactive, active, disabled and icon
 * states.
 */
using UnityEngine;

public class Parameters
{
	#region consts
	public const string MASTER_SERVER_GAME_NAME = "BloodyBunnies";
	
	//default values
	
	public const int DEFAULT_LOCAL_COUNT = 1;
	public const int DEFAULT_GUEST_COUNT = 3;
	
	public const float TOO_OLD_PACKAGE = 0.1f;
	public const int SERVER_PORT = 25001;
	
	public const int DEFAULT_KILL_COUNT = 10;
	public const int DEFAULT_GAME_DURATION = 3; // minutes

	public const int DEFAULT_DM_BOT_COUNT = 2;
	public const int DEFAULT_CH_BOT_COUNT = 2;
	public const int DEFAULT_BOT_LEVEL = 1;
	
	public const int MAX_PLAYER_COUNT = 6;
	
	public const float CARROT_RESPAWN_DELAY = 0.3f;
	
	public const float ERROR_MESSAGE_DURATION = 3.0f;
	
	/// <summary>
	/// The red threshold (15) is below the plain one (45), so a countdown reaches the plain
	/// threshold first.
	/// </summary>
	public const int TIME_DISPLAY_TRESHOLD = 45;
	public const int TIME_DISPLAY_TRESHOLD_RED = 15;
	
	public const float BACK_TO_MENU_DELAY = 0.5f;
	public const float ACHIEVEMENT_DISPLAY_DELAY = 2f;
	
	public const float LOG_MESSAGE_DURATION = 5f;
	
	/// <summary>
	/// These are static fields rather than const because C# cannot declare a Color const. They are
	/// not readonly, so any code can reassign them and the change is global.
	/// </summary>
	public static Color ERROR_MESSAGE_COLOR = Color.red;
	#endregion

	#region UI Sprite colors
	// Text
	public static Color colorText = new Color (0.5f, 0.5f, 0.5f);
	public static Color colorTextOutline = new Color (0, 0, 0); 
	public static float colorBlendText = 1.0f;

	// Inactive
	public static Color colorInactive = new Color (1f, 1f, 1f);
	public static Color colorInactiveOutline = new Color (0, 0, 0); 
	public static float colorBlendInactive = 1.0f;
	
	// Active
	public static Color colorActive = new Color (1f, 0.4745098f, 0);
	public static Color colorActiveOutline = new Color (0f, 0f, 0f); 
	/// <summary>
	/// Active uses blend 0, text and inactive use 1, and disabled and icon use 0.5.
	/// </summary>
	public static float colorBlendActive = 0.0f;
	
	// Disabled
	public static Color colorDisabled = new Color (0.7333333f, 0.6588235f, 0.6156863f);
	public static Color colorDisabledOutline = new Color (1f, 1f, 1f); 
	public static float colorBlendDisabled = 0.5f;
	
	// Icon
	public static Color colorIconActive = new Color (1f, 0.4745098f, 0);
	public static Color colorIconInactive = new Color (1f, 1f, 1f);
	public static float colorBlendIcon = 0.5f;
	#endregion
}

/*
 * Drives the ad banner and the upgrade to the full version through calls on the Unity player's
 * current Android activity. Update watches level changes: on StartMenu it shows the game's own ad,
 * or a fetched banner after eight seconds, and elsewhere it hides the banner. After
 * CheckForUpgrade, points are polled every frame until the activity returns something other than
 * -1. Enough points, or a purchase callback, call DoUpgrade. State is static and shared, and
 * Initialize must set currentActivity before any activity call.
 */
using UnityEngine;

public class MyTapjoy  : MonoBehaviour
{
	protected const int BANNER_HEIGHT = 50;
	protected const int BANNER_WIDTH = 320;
	protected const int TAP_POINTS_REQUIRED = 10;
	protected const string BANNER_DIMENSION = "320x50"; 
	protected const string BB_TAPJOY_ID = "YOUR_TAPJOY_APP_ID"; 
	protected const string BB_SECRET_KEY = "YOUR_TAPJOY_SECRET_KEY"; 

    /// <summary>
    /// Set by the first Awake. Any later instance destroys only its component.
    /// </summary>
    protected static MyTapjoy singleton;
    public GameObject ourOwnAd;

	public static bool isUpgraded = false;
	
	protected static bool showingBanner;
	protected static float bannerChangeTime;
	
	public static AndroidJavaClass tapjoyConnect;
	public static AndroidJavaObject currentActivity;
	
	public static bool fetchingTapPoints;
	protected static bool initialized;
	
	protected float menuStartTime;
	protected string previousLevelName = string.Empty;
	
	protected static int tapjoyPoints;
	
	private void Awake() 
	{
		if (singleton != null)     
		{
			Destroy(this);
		}
		else
		{
	        singleton = this;
	    }
		
		// This check still runs for a duplicate being destroyed, and it sets the shared flag.
		if (PlayerPrefs.HasKey("UPGRADED") == true)     
		{
			isUpgraded = true;
			return;
		}
	}
	
	/// <summary>
	/// Runs once, and is skipped when already upgraded, which leaves currentActivity unset. The
	/// banner is centered at the bottom: on a 480-wide screen x is (480 - 320) / 2 = 80 and y is
	/// the screen height minus 50.
	/// </summary>
	public static void Initialize()
	{
		if (initialized || isUpgraded)
		{
			return;
		}
		
		AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
 		currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		currentActivity.Call("initialize", BB_TAPJOY_ID, BB_SECRET_KEY, BANNER_DIMENSION, (Screen.width - BANNER_WIDTH) / 2, Screen.height-BANNER_HEIGHT, true);
		
		initialized = true;
	}
	
	/// <summary>
	/// Showing fetches again only when hidden or past the 30-second refresh time. Hiding always
	/// deactivates the own ad, but calls the activity only if a banner was marked as shown.
	/// </summary>
	protected static void ShowBanner(bool display)
	{
		if (display == true)
		{
			if (showingBanner == false || Time.time > bannerChangeTime)
			{
				currentActivity.Call("fetchNewAd");
				showingBanner = true;
				bannerChangeTime = Time.time + 30f;
			}
		}
		else
		{
			singleton.ourOwnAd.SetActiveRecursively(false);
			
			if (showingBanner == true)
			{
				currentActivity.Call("hideBannerAd");
				showingBanner = false;
			}
		}
	}
	
	private void Start()
	{
		Initialize();
	}
	
	/// <summary>
	/// Starts a fetch that Update polls, and the answer goes to tapPointsReceived.
	/// </summary>
	public static void CheckForUpgrade()
	{
		Initialize();
		
		if (isUpgraded == true)
		{
			return;
		}
		
		currentActivity.Call("fetchTapPoints");
		fetchingTapPoints = true;
	}
	
	public static void DoUpgrade()
	{
		PlayerPrefs.SetInt("UPGRADED", 1);
		isUpgraded = true;
		
		Connection.GetConnection().DisplayHudMessage("Congratulations, you have upgraded", Color.white);
		Connection.GetConnection().DisplayHudMessage(" the game to the full version !", Color.white);
		
		ShowBanner(false);
		
		singleton.ourOwnAd.SetActiveRecursively(false);
			
		// The start menu is reloaded only when the current level is StartMenu or Upgrade.
		if (Connection.GetConnection().loadedLevelName == "StartMenu" ||
			Connection.GetConnection().loadedLevelName == "Upgrade")
		{
			Connection.GetConnection().LoadLevel("StartMenu");
		}
	}
	
	public void Update()
	{
		if (isUpgraded == true)
		{
			return;
		}
		
		//if the level has changed
		if (previousLevelName != Connection.GetConnection().loadedLevelName)
		{
			// Only the first frame on a new level takes this branch. On StartMenu it starts the
			// timer and shows the own ad only when the GORE key exists.
			previousLevelName = Connection.GetConnection().loadedLevelName;
			
			if (Connection.GetConnection().loadedLevelName == "StartMenu")
			{
				menuStartTime = Time.time;
				
				if (PlayerPrefs.HasKey("UPGRADED") == false && PlayerPrefs.HasKey("GORE") == true)
				{
					ourOwnAd.SetActiveRecursively(true);
				}
			}
			else
			{
				ShowBanner(false);
			}
		}
		else if (previousLevelName == "StartMenu" && menuStartTime != -1f)
		{
			// After eight seconds on the menu, the banner shows unless a connecting message, a
			// loading message or the help page is active. Before that, if GORE is missing the
			// timer restarts every frame, so the banner never appears. If GORE exists, the own ad
			// follows the same visibility test.
			if (menuStartTime + 8.0f <= Time.time)
			{
				if (PlayerPrefs.HasKey("UPGRADED") == false)
				{
					ShowBanner(Connection.GetConnection().connectingMessage.active == false &&
						Connection.GetConnection().loadingMessage.active == false &&
						(!(GameIF.GetGame() != null && GameIF.GetGame() is StartMenu && (GameIF.GetGame() as StartMenu).helpPageBack.active == true)));
				}
			}
			else if (PlayerPrefs.HasKey("GORE") == false)
			{
				menuStartTime = Time.time;
			}
			else
			{
				ourOwnAd.SetActiveRecursively(Connection.GetConnection().connectingMessage.active == false &&
					Connection.GetConnection().loadingMessage.active == false &&
					(!(GameIF.GetGame() != null && GameIF.GetGame() is StartMenu && (GameIF.GetGame() as StartMenu).helpPageBack.active == true)));
			}
		}
		
		// A result of -1 means no answer yet, so polling continues on the next frame.
		if (fetchingTapPoints == true)
		{
			int totalPoints = currentActivity.Call<int>("getTapPoints");
			
			if (totalPoints != -1)
			{
				tapPointsReceived(totalPoints);
				fetchingTapPoints = false;
			}
		}
	}
	public static void ShowOffersScreen()
	{
		currentActivity.Call("showOfferWall");
		
		if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
		{
			DoUpgrade();
		}
	}
	
	
	/// <summary>
	/// Stores the total even when already upgraded. At 10 or more points it upgrades; otherwise it
	/// shows the count on an UpgradeScreen object if one exists, so 7 points displays 7.
	/// </summary>
	private static void tapPointsReceived(int totalPoints)
	{
		tapjoyPoints = totalPoints;
		
		if (isUpgraded == true)
		{
			return;
		}
		
		if (totalPoints >= TAP_POINTS_REQUIRED)
		{
			DoUpgrade();
			return;
		}
		
		GameObject upgradeScreen = GameObject.Find("UpgradeScreen");
		
		if (upgradeScreen != null)
		{
			upgradeScreen.GetComponent<UpgradeScreen>().SetTapPoints(totalPoints);
		}
	}
	
	public static int GetTapjoyPoints()
	{
		return tapjoyPoints;
	}
		
	private static void receiveTapPointsFailed()
	{
	}
	
	private static void tapPointsSpent(int totalPoints)
	{
	}
	
	private static void spendTapPointsFailed()
	{
	}
	
	private static void availableItemsReceived(int totalItems)
	{
	}
	
	private static void getAvailableItemsFailed()
	{
	}
	
	private static void virtualGoodDownloaded()
	{
	}
	
	/// <summary>
	/// A purchase upgrades regardless of the point total.
	/// </summary>
	private static void virtualGoodPurchased()
	{
		DoUpgrade();
	}
}

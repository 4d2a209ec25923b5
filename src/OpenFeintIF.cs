using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Wraps the OpenFeint facade for achievements, dashboard and leaderboard scores; every entry point
/// initializes lazily.
/// </summary>
public class OpenFeintIF : MonoBehaviour 
{
	protected static bool isAndroid = false;
	protected static bool isIOS = false;
	
	protected static OpenFeintFacade androidOpenFeint;
	
	protected static bool initialized;
	private static Dictionary<string, int> ad;
	
	private void Awake()
	{
		Initialize();
	}
	
	protected static void Initialize()
	{
		if (initialized) 
		{
			return;
		}
		
		// Android is assumed unconditionally, so androidOpenFeint is always created before use.
		isAndroid = true;
		androidOpenFeint = new OpenFeintFacade();
		androidOpenFeint.Init("Bloody Bunnies", "YOUR_OPENFEINT_PRODUCT_KEY", "YOUR_OPENFEINT_PRODUCT_SECRET", "YOUR_OPENFEINT_APP_ID", 2);
		
		if (!isIOS && !isAndroid)
		{
		}
		
		initialized = true;
	}
	
	/// <summary>
	/// Unlock Achievement
	/// </summary>
	/// <param name="achievementID">the id of achievement to unlock</param>
	public static void UnlockAchievement(int achievementID)
	{
		// try initializing if it was not set before.
		Initialize();	
		
		androidOpenFeint.UnlockAchievement(achievementID);
		
		if (!isIOS && !isAndroid)
		{
		}
	}
	
	/// <summary>
	/// Launch Open Feint bew Interface dashboard
	/// </summary>
	public static void LaunchDashboard()
	{
		Initialize();
		
		androidOpenFeint.OpenDashboard();
		
		if (!isIOS && !isAndroid)
		{
		}	
	}
	
	/// <summary>
	/// Submit high score associated to a leaderboard
	/// </summary>
	/// <param name='name'>
	/// leaderboard name
	/// </param>
	/// <param name='score'>
	/// score to be posted
	/// </param>
	public static void SetHighScore(string name, int score)
	{
		Initialize();
		
		long leaderboardId = GetLeaderboardId(name);
		
		// Unknown leaderboard names map to -1 and the score is dropped with an error log.
		if (leaderboardId == -1)
		{
			Debug.LogError("Leaderboard id is null");
			return;
		}
			
		androidOpenFeint.SubmitScore(leaderboardId.ToString(), score);
		
		if (!isIOS && !isAndroid)
		{
		}		
	}
	
   /// <summary>
   /// Returns the leaderBoardId business logic to publish score on each different leaderboard.
   /// </summary>
	public static long GetLeaderboardId(string leaderboardName)
	{
		switch (leaderboardName)
		{
			case "LDB_SURVIVAL_RECORD":
				// C# has no octal literals, so the leading zero is ignored and this is 773376
				// decimal.
				return 0773376;
			
			case "LDB_KILLS":
				return 0773406;
				
			case "LDB_DM_WON":
				return 0773386;
			
			case "LDB_CH_WON":
				return 0773396;
				
			case "LDB_CARROTS":
				return 0773366;
				
			default:
				return -1;
		}
	}
}

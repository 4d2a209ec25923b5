// Stand-ins for two outside services: the achievements/leaderboard service (OpenFeintFacade), which prints what
// it is told, and the Android in-app billing kit (RRInappBilling*), which answers every purchase unpaid.
using System;
using UnityEngine;

public class OpenFeintFacade
{
	public void Init(string name, string key, string secret, string appId, int orientation)
	{
		Console.WriteLine("[OpenFeint] initialised");
	}
	public void OpenDashboard() { Console.WriteLine("[OpenFeint] dashboard opened"); }
	public void UnlockAchievement(int id) { Console.WriteLine("[OpenFeint] achievement unlocked " + id); }
	public void SubmitScore(string leaderboardId, int score)
	{
		Console.WriteLine("[OpenFeint] score " + score + " submitted to " + leaderboardId);
	}
}

public static class RRInappBillingCallback
{
	public static event Action<string> purchaseSuccessful;
	public static event Action<string> purchaseFailed;
	public static event Action<string> purchaseCancelled;

	internal static void Failed(string error) { purchaseFailed?.Invoke(error); }
	/// <summary>Only a test's own call makes a purchase succeed.</summary>
	internal static void Succeeded(string product) { purchaseSuccessful?.Invoke(product); }
}

public static class RRInappBillingPluginKit
{
	public static void InitInAppBillingSupport() { Console.WriteLine("[Billing] initialised"); }
	/// <summary>No store is reachable here: every purchase answers unpaid.</summary>
	public static void BuyProduct(string product)
	{
		Console.WriteLine("[Billing] BuyProduct " + product + ": not paid");
		RRInappBillingCallback.Failed("not paid");
	}
}

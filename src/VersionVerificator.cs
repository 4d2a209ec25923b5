/*
 * Fetches a remote text and compares it with betaVersionCode. A match loads SplashScreen; a
 * mismatch shows the expired and visit-site objects and hides the wait message.
 */
using UnityEngine;

public class VersionVerificator : MonoBehaviour 
{
	protected string betaVersionCode = "1.04";
	
	protected WWW www;
	
	protected float wwwTime;
	
	public GameObject betaVersionExpired;
	public GameObject visitWebsite;
	public GameObject pleaseWait;
	
	private void Start()
	{
		www = new WWW("http://www.versioncheck.example/versionCheck/betaVersionCode.txt");
		wwwTime = Time.time;
	}
	
	private void Update()
    {
		// A request that errors or throws is restarted, and an unfinished one is restarted after
		// 10 seconds.
		if (www.isDone == true)
		{
			
			try
			{
				if (www.error != null)
				{
					www = new WWW("http://www.versioncheck.example/versionCheck/betaVersionCode.txt");
					wwwTime = Time.time;
				}
				else if (www.text.StartsWith(betaVersionCode) == true)
				{
					Application.LoadLevel("SplashScreen");
				}
				else
				{
					betaVersionExpired.SetActiveRecursively(true);
					visitWebsite.SetActiveRecursively(true);
					pleaseWait.SetActiveRecursively(false);
				}
			}
			catch (System.Exception)
			{
				www = new WWW("http://www.versioncheck.example/versionCheck/betaVersionCode.txt");
			}
		}
		else if (wwwTime + 10.0f < Time.time)
		{
			www = new WWW("http://www.versioncheck.example/versionCheck/betaVersionCode.txt");
			wwwTime = Time.time;
		}
    }
}

/*
 * Shows one splash image matched to the screen's aspect ratio on the first frame, then loads the
 * StartMenu scene on the next frame. Awake fixes the orientation to landscape and sets the sleep
 * timeout.
 */
using UnityEngine;

public class SplashScreen : MonoBehaviour
{
	/// <summary>
	/// Game objects for the 3 splash screens
	/// </summary>
	public GameObject splash1_66666, splash1_5, splash1_33333;
	private bool updatedOnce = false;
	
	void Awake()
	{
		Screen.orientation = ScreenOrientation.LandscapeLeft;
		Screen.sleepTimeout = 0;
	}
	
	
	void Update()
	{
		Connection.AutoRotateScreen();
		
		if (!updatedOnce)
		{
			float ratio = ((float)Screen.width / (float)Screen.height);
						
			// Examples: 1024x768 gives 1.333 and picks splash1_33333, 960x640 gives 1.5 and picks
			// splash1_5, and 1280x800 gives 1.6 and falls through to splash1_66666.
			if (ratio < 1.45f)
			{
				splash1_66666.active = false;
				splash1_5.active = false;
				splash1_33333.active = true;
			}
			else if (ratio < 1.6f)
			{
				splash1_66666.active = false;
				splash1_5.active = true;
				splash1_33333.active = false;
			}
			else
			{
				splash1_66666.active = true;
				splash1_5.active = false;
				splash1_33333.active = false;
			}
			
			updatedOnce = true;
		}
		
		else
		{
			Application.LoadLevel("StartMenu");
		}
	}
}

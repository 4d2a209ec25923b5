/*
 * Holds tunable camera-tracking settings for a map. On Awake, and only when the current game is an
 * ActualGame, it picks a minimum zoom distance from the platform and exact screen size. It then
 * passes that value and every other field to the player camera in a single SetParameters call. In
 * any other game type it does nothing.
 */
using UnityEngine;

public class MapParameters : MonoBehaviour
{
	/// <summary>
	/// Only the minimum Z depends on the device. The speeds, maxZ and the overview, tracking and
	/// rabbit borders reach the camera unchanged.
	/// </summary>
	public float trackSpeedH = 5f;
	public float trackSpeedV = 3f;
	public float trackSpeedDezoom = 3f;
	public float trackSpeedZoom = 0.35f;
	public float minZ_default = 16f;
	public float minZ_iPhone_480x320 = 16f;
	public float minZ_iPad_1024x768 = 16f;
	public float minZ_webBuild_800x600 = 16f;
	/// <summary>
	/// Unlike the other minimum Z defaults of 16, Android at 480x320 defaults to 2.
	/// </summary>
	public float minZ_android_480x320 = 2f;
	public float minZ_android_800x480 = 16f;
	public float minZ_android_854x480 = 16f;
	public float minZ_android_1024x600 = 16f;
	public float maxZ = 50f;
	public float mapBorderX_overview = 8f;
	public float mapBorderUp_overview = 3f;
	public float mapBorderDown_overview = 5f;
	public float mapBorderX_tracking = 8f;
	public float mapBorderUp_tracking = 3f;
	public float mapBorderDown_tracking = 5f;
	public float rabbitBorderX = 0.2f;
	public float rabbitBorderUp = 0.2f;
	public float rabbitBorderDown = 0.2f;
	
	private void Awake()
	{
		GameIF game = GameIF.GetGame();
		
		if (game != null && game is ActualGame)
		{
			// Unmatched sizes keep minZ_default. Width and height must match exactly, so a rotated
			// 320x480 screen falls back to the default.
			float device_minZ = minZ_default;
			
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				if (Screen.width == 480 && Screen.height == 320)
				{
					device_minZ = minZ_iPhone_480x320;
				}
				
				else if (Screen.width == 1024 && Screen.height == 768)
				{
					device_minZ = minZ_iPad_1024x768;
				}
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				if (Screen.width == 480 && Screen.height == 320)
				{
					device_minZ = minZ_android_480x320;
				}
				
				else if (Screen.width == 800 && Screen.height == 480)
				{
					device_minZ = minZ_android_800x480;
				}
				
				else if (Screen.width == 854 && Screen.height == 480)
				{
					device_minZ = minZ_android_854x480;
				}
				
				else if (Screen.width == 1024 && Screen.height == 600)
				{
					device_minZ = minZ_android_1024x600;
				}
			}
			else
			{
				// Other platforms, such as desktop or editor, reuse the mobile fields by
				// resolution, so an 800x480 window gets minZ_android_800x480.
				if (Screen.width == 800 && Screen.height == 600)
				{
					device_minZ = minZ_webBuild_800x600;
				}
				
				else if (Screen.width == 480 && Screen.height == 320)
				{
					device_minZ = minZ_iPhone_480x320;
				}
				
				else if (Screen.width == 1024 && Screen.height == 768)
				{
					device_minZ = minZ_iPad_1024x768;
				}
				
				else if (Screen.width == 800 && Screen.height == 480)
				{
					device_minZ = minZ_android_800x480;
				}
				
				else if (Screen.width == 854 && Screen.height == 480)
				{
					device_minZ = minZ_android_854x480;
				}
				
				else if (Screen.width == 1024 && Screen.height == 600)
				{
					device_minZ = minZ_android_1024x600;
				}
			}	
	
			// ActualGame must have playerCamera assigned. Every argument is a float, so a swapped
			// order still compiles; keep it aligned with SetParameters.
			GameCameraScript camera = (game as ActualGame).playerCamera;
			camera.SetParameters(trackSpeedH, trackSpeedV, trackSpeedDezoom, 
				                 trackSpeedZoom, device_minZ, maxZ, mapBorderX_overview, 
				                 mapBorderUp_overview, mapBorderDown_overview, 
				                 mapBorderX_tracking, mapBorderUp_tracking, mapBorderDown_tracking,
				                 rabbitBorderX, rabbitBorderUp, rabbitBorderDown);
		}
	}
}

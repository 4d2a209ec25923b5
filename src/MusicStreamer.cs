/*
 * Holds static slots for a music download and the main theme clip.
 */
using UnityEngine;

public class MusicStreamer : MonoBehaviour {

	
	protected static WWW musicFetcher = null;
	
	public static AudioClip mainTheme = null;

}

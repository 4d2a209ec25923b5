/*
 * On Awake, destroys leftover menu objects, including cameras, music, UI and the menu world. Each
 * is found by its exact scene name, so a renamed object is left alone.
 */
using UnityEngine;

public class MenuSceneDestroyer : MonoBehaviour 
{
	private void Awake()
	{
		Destroy(GameObject.Find("Credits"));
		Destroy(GameObject.Find("FirstChoice"));
		Destroy(GameObject.Find("Hud Camera"));
		Destroy(GameObject.Find("MenuMainCamera"));
		Destroy(GameObject.Find("MainMusic"));
		Destroy(GameObject.Find("NotificationDisplayer"));
		Destroy(GameObject.Find("StartMenu"));
		Destroy(GameObject.Find("UIManager"));
		// Unity names instantiated copies with a "(Clone)" suffix, so only an instantiated menu
		// world matches here.
		Destroy(GameObject.Find("World_Menu_Beautiful(Clone)"));
		Destroy(GameObject.Find("CellWorld"));
	}
	
	private void Update()
	{
	}
}

/*
 * A quit confirmation dialog: showing it disables the menu's buttons, Yes quits, and No restores
 * the buttons and hides the dialog.
 */
using UnityEngine;

public class QuitYesNo : MonoBehaviour
{
	public PixelButton YesButton;
	public PixelButton NoButton;
	public GameObject displayOnOff;
	public StartMenu menu;
	
	public void Initialize(StartMenu menu)
	{
		YesButton.Initialize(new StartMenu.Action(Yes));
		NoButton.Initialize(new StartMenu.Action(No));
		// Initialize must run before ShowQuitConfirmMessage, which uses the stored menu.
		this.menu = menu;
	}
	
	public void ShowQuitConfirmMessage()
	{
		menu.disableAllButtons();
		gameObject.SetActiveRecursively(true);
	}
	
	public void Yes()
	{
		Application.Quit();	
	}
	
	public void No()
	{
		menu.enableAllButtons();
		gameObject.SetActiveRecursively(false);
	}
}

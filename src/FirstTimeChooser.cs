/*
 * On a first visit, wires both buttons to store 0 (cute) or 1 (bloody) under "GORE", play the
 * matching sound, set menu.firstChoiceMade and hide the chooser. If the key already exists, it
 * marks the choice made and hides itself at once.
 */
using UnityEngine;

/// <summary>
/// First time choice: do you want to be cute or bloodthirsty ^_^
/// </summary>
public class FirstTimeChooser : MonoBehaviour {

    protected bool firstVisit;
    
    public PixelButton cuteButton;
    public PixelButton bloodyButton;
    public StartMenu menu;
    public AudioSource cuteSound;
    public AudioSource bloodySound;
    
    
    private void Start() {
    	// The presence of the key, not its value, decides whether this is the first visit.
    	firstVisit = !PlayerPrefs.HasKey("GORE");
		if (firstVisit) {
            cuteButton.Initialize(new StartMenu.Action(SelectCute));
            bloodyButton.Initialize(new StartMenu.Action(SelectBloody));
		}
		else {
			menu.firstChoiceMade = true;
			gameObject.SetActiveRecursively(false);
		}
    }
    
    
    public void SelectBloody() {
        PlayerPrefs.SetInt("GORE", 1);
        menu.firstChoiceMade = true;
        bloodySound.Play();
        gameObject.SetActiveRecursively(false);
    }
    

    public void SelectCute() {
        PlayerPrefs.SetInt("GORE", 0);
        menu.firstChoiceMade = true;
        cuteSound.Play();
        gameObject.SetActiveRecursively(false);
    }
    
}

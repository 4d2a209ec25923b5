/*
 * Lets the player type a server address into an on-screen GUI field of up to 15 characters,
 * prefilled from SERVER_IP; the start button saves it and loads Level01 through Connection.
 */
using UnityEngine;

public class TextInputField : MonoBehaviour
{
	public Transform cam;
	public Button startButton;
	private string field;
	
	// Use this for initialization
	void Awake ()
	{
		startButton.Initialize(cam  , StartGame);
		if(field == null)
			field = PlayerPrefs.GetString("SERVER_IP");
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
	
	public void StartGame()
	{
		PlayerPrefs.SetString("SERVER_IP", field);
		
		Connection.GetConnection().menu = null;
		Connection.GetConnection().LoadLevel("Level01");
	}
	void OnGUI()
	{
		field = GUI.TextField(new Rect (Screen.width / 2 - (120 / 2), Screen.height / 2 - 10, 120, 20), field, 15);
	}
}

/*
 * Abstract MonoBehaviour shared by game and menu scenes, holding the player list, world and sound
 * flags. SetupWorld creates the world from a prefab and hands it this object, and GetGame finds
 * the active instance by scene object name.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class GameIF : MonoBehaviour {
	public List<Player> playerList = new List<Player>();
	public CellWorld world;
	public bool FXSoundOn;
	public bool musicOn;
	public InputAbstraction playerInputNone;
	
	public virtual void SetupWorld(CellWorld worldPrefab)
	{
		world = (CellWorld)Instantiate(worldPrefab,Vector3.zero, Quaternion.identity);
		world.Initialize(this);
	}
	
	/// <summary>
	/// Tries "Game" first, then "StartMenu", and returns null, after logging, if neither exists.
	/// </summary>
	public static GameIF GetGame()
	{
		GameObject game = GameObject.Find("Game");
		GameObject mainMenu = GameObject.Find("StartMenu");
		if(game)
			return game.GetComponent<GameIF>();
		else if(mainMenu)
			return mainMenu.GetComponent<GameIF>();
		else
			Debug.LogError("ERROR : Cannot find 'Game' entity");
		return null;
	}
	
	public virtual bool isPaused()
	{
		return false;
	}

	public virtual void OnMusicDownloaded()
	{
	}
}

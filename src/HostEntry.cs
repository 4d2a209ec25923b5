using System;
using UnityEngine;

/// <summary>
/// Graphic entry for a possible Unity3d host, that includes both
/// the Unity3d host and text displayers for its info.
/// </summary>
public class HostEntry : MonoBehaviour {
	
	public SpriteText creator;
	public Button mode;
	public Button map;
	public TextDisplayer timeLimit;
	public TextDisplayer nbKills;
	public TextDisplayer nbAI;
	public TextDisplayer nbConnectedPlayers;
	public TextDisplayer nbPlayers;
	public TextDisplayer ping;
	public Button background;
	
	public HostData host;
	
	
	private void Awake() {
		creator.Text = "Nobody";
		// Placeholders shown until SetHost fills the entry; ping is optional.
		timeLimit.Initialize (null, 0);
		nbAI.Initialize (null, 0);
		nbPlayers.Initialize (null, 0);
		nbConnectedPlayers.Initialize (null, 0);
		nbKills.Initialize(null, "  ");
		if (ping != null)
			ping.Initialize(null, "-");
	}
	
	
	public void SetHost(HostData hostData) {
		host = hostData;
		
		try {
			gameObject.SetActiveRecursively (true);
			
			String gameName = hostData.gameName;
			
			creator.Text = GamePublicName.GetCreatorName(gameName);
			// _r doubles as a graphic index: 1 for deathmatch, 2 otherwise.
			mode._r = (GamePublicName.GetGameMode(gameName) == ActualGame.GameMode.DeathMatch) ? 1 : 2;
			map._r = GamePublicName.GetMapId(gameName);
			timeLimit.setValue (GamePublicName.GetTimeLimit(gameName)+"'");
			// Kill limit is shown only for mode 1; blank spaces otherwise.
			nbKills.setValue ( (mode._r == 1) ? GamePublicName.GetKillLimit(gameName).ToString() : "  ");
			nbAI.setIntValue (GamePublicName.GetAIPlayerCount(gameName));
			// The player total counts local and guest players.
			nbPlayers.setIntValue (GamePublicName.GetLocalPlayerCount(gameName) + GamePublicName.GetGuestPlayerCount(gameName));
			// One is added when two players are local, since the host's connection count does not
			// include the second local player.
			nbConnectedPlayers.setIntValue (hostData.connectedPlayers + ((GamePublicName.GetLocalPlayerCount(gameName) == 2) ? 1 : 0));
			if (ping != null)
				ping.setValue("-");
		}
		catch (GamePublicName.GameNameException E) {
			Debug.LogError("Game name ("+hostData.gameName+") is not valid : "+E);
			Empty ();
		}
	}
	
	
	/// <summary>
	/// Disables the object and removes the reference to the network host.
	/// </summary>
	public void Empty() {
		gameObject.SetActiveRecursively(false);
		host = null;
	}
	
	
	/// <summary>
	/// Tells the user the ping time of the entry
	/// </summary>
	public void SetPing(int pingValue) {
		if (ping != null)
			ping.setIntValue(pingValue);
	}
	
	
}

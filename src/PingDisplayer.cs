/*
 * Shows the average ping to server each frame, once other code sets serverExists.
 */
using UnityEngine;

public class PingDisplayer : TextDisplayer {
	
	void Start() {
		Initialize (null, 0);		
	}
	
	public NetworkPlayer server;
	public bool serverExists = false;

	public void Update () {
		if (serverExists)
			setIntValue(Network.GetAveragePing(server));
		base.Update();
	}
}

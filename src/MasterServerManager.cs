/*
 * Downloads the master server address as text, retries three seconds after a failed download and
 * stores the trimmed result in MasterServer.ipAddress. The object survives scene loads, and a
 * failed master-server connection clears ready so Update fetches the address again.
 */
using UnityEngine;

public class MasterServerManager : MonoBehaviour
{
	protected WWW www = null;
	public bool ready = false;
	
	protected float tryAgainLater = 0;

	void Awake() {
		DontDestroyOnLoad(gameObject);
	}

	void Start() {
		www = new WWW("http://www.game-lobby.example/masterServer/ipAddress.txt");
	}
	
	void Update() {
		if(!ready) {
			if(tryAgainLater > 0) {
				tryAgainLater -= Time.deltaTime;
			}
			else {
				try{
					if(null == www) {
						www = new WWW("http://www.game-lobby.example/masterServer/ipAddress.txt");
					}
					else if(www.isDone) {
						if(www.error != null) {
							www = null;
							tryAgainLater = 3f;
						}
						else {
							MasterServer.ipAddress = www.text.TrimEnd(new char[]{'\n', ' ', '\r'});
							ready = true;

							www = null;
						}
					}
				}
				catch{}
			}
			return;
		}
		else {
			return;
		}
	}

	public void OnFailedToConnectToMasterServer(NetworkConnectionError error) {
		ready = false;
		return;
	}

	
}

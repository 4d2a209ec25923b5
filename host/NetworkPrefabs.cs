// The network prefabs (§2.3): Messenger, Streamer and MultiStreamer, each with the NetworkView that carries it.
using UnityEngine;

static class NetworkPrefabs
{
	static Messenger messenger;

	public static Messenger Messenger()
	{
		// Built once and then cached. The bool test is also false for a destroyed messenger, which
		// is then built again with new streamer prefabs.
		if (messenger) return messenger;
		messenger = Make.Prefab(Make.Add<Messenger>("Messenger"));
		messenger.gameObject.AddComponent<NetworkView>().observed = messenger;
		messenger.streamerPrefab = Observed<Streamer>("Streamer");
		messenger.multiStreamerPrefab = Observed<MultiStreamer>("MultiStreamer");
		Network.RegisterPrefab(messenger);
		Network.RegisterPrefab(messenger.streamerPrefab);
		Network.RegisterPrefab(messenger.multiStreamerPrefab);
		return messenger;
	}

	/// <summary>
	/// Makes a prefab of a new T on an object named and tagged with name, with a NetworkView that
	/// observes the script.
	/// </summary>
	static T Observed<T>(string name) where T : MonoBehaviour, new()
	{
		T script = Make.Prefab(Make.Add<T>(name));
		script.gameObject.tag = name;
		script.gameObject.AddComponent<NetworkView>().observed = script;
		return script;
	}
}

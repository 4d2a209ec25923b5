// Stand-in for Unity's legacy networking (Network, NetworkView, RPC, BitStream, MasterServer, Ping).
// Placeholder for the build: the server half works on this machine with no clients.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum NetworkConnectionError
	{
		NoError = 0, RSAPublicKeyMismatch = 21, InvalidPassword = 23, ConnectionFailed = 15, TooManyConnectedPlayers = 18,
		ConnectionBanned = 22, AlreadyConnectedToServer = 16, AlreadyConnectedToAnotherServer = -1, CreateSocketOrThreadFailure = -2,
		IncorrectParameters = -3, EmptyConnectTarget = -4, InternalDirectConnectFailed = -5, NATTargetNotConnected = 69,
		NATTargetConnectionLost = 71, NATPunchthroughFailed = 73
	}
	public enum NetworkDisconnection { LostConnection = 20, Disconnected = 19 }
	public enum RPCMode { Server = 0, Others = 1, OthersBuffered = 5, All = 2, AllBuffered = 6 }
	public enum MasterServerEvent { RegistrationFailedGameName = 0, RegistrationFailedGameType = 1, RegistrationFailedNoServer = 2, RegistrationSucceeded = 3, HostListReceived = 4 }
	public enum ConnectionTesterStatus
	{
		Error = -2, Undetermined = -1, PublicIPIsConnectable = 0, PublicIPPortBlocked = 1, PublicIPNoServerStarted = 2,
		LimitedNATPunchthroughPortRestricted = 3, LimitedNATPunchthroughSymmetric = 4, NATpunchthroughFullCone = 5,
		NATpunchthroughAddressRestrictedCone = 6
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RPC : Attribute { }

	public struct NetworkPlayer
	{
		internal int id;
		internal NetworkPlayer(int id) { this.id = id; }
		public string ipAddress { get { return "127.0.0.1"; } }
		public static bool operator ==(NetworkPlayer a, NetworkPlayer b) { return a.id == b.id; }
		public static bool operator !=(NetworkPlayer a, NetworkPlayer b) { return a.id != b.id; }
		public override bool Equals(object o) { return o is NetworkPlayer && ((NetworkPlayer)o).id == id; }
		public override int GetHashCode() { return id; }
		public override string ToString() { return id.ToString(); }
	}

	public struct NetworkViewID
	{
		internal int id;
		public static bool operator ==(NetworkViewID a, NetworkViewID b) { return a.id == b.id; }
		public static bool operator !=(NetworkViewID a, NetworkViewID b) { return a.id != b.id; }
		public override bool Equals(object o) { return o is NetworkViewID && ((NetworkViewID)o).id == id; }
		public override int GetHashCode() { return id; }
	}

	public struct NetworkMessageInfo
	{
		public NetworkPlayer sender;
		public double timestamp;
	}

	public class BitStream
	{
		public bool isWriting;
		public void Serialize(ref int value) { }
		public void Serialize(ref short value) { }
	}

	public class NetworkView : Behaviour
	{
		public NetworkViewID viewID;
		public Component observed;

		public void RPC(string name, RPCMode mode, params object[] args)
		{
			if (mode == RPCMode.All || mode == RPCMode.AllBuffered || mode == RPCMode.Server && Network.isServer)
				Invoke(name, args, Network.player);
		}
		public void RPC(string name, NetworkPlayer target, params object[] args)
		{
			if (target == Network.player) Invoke(name, args, Network.player);
		}

		internal void Invoke(string name, object[] args, NetworkPlayer sender)
		{
			foreach (MonoBehaviour mb in gameObject.components.OfType<MonoBehaviour>())
			{
				MethodInfo m = mb.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (m == null) continue;
				object[] a = args;
				if (m.GetParameters().Length == args.Length + 1)
					a = args.Concat(new object[] { new NetworkMessageInfo { sender = sender, timestamp = Network.time } }).ToArray();
				m.Invoke(mb, a);
			}
		}
	}

	public static class Network
	{
		static int nextViewID = 1;
		internal static bool isServer;
		public static NetworkPlayer player { get { return new NetworkPlayer(0); } }
		public static double time { get { return Time.time; } }

		public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
		{
			isServer = true;
			Engine.BeforeFrame += ServerInitialized;
			return NetworkConnectionError.NoError;
		}
		static void ServerInitialized()
		{
			Engine.BeforeFrame -= ServerInitialized;
			Engine.Broadcast("OnServerInitialized");
		}
		public static NetworkConnectionError Connect(string ip, int port) { return NetworkConnectionError.ConnectionFailed; }
		public static NetworkConnectionError Connect(HostData host) { return NetworkConnectionError.ConnectionFailed; }
		public static void Disconnect() { isServer = false; }
		public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
		{
			Object o = Object.Instantiate(prefab, position, rotation);
			GameObject go = o as GameObject ?? ((Component)o).gameObject;
			if (go.networkView) go.networkView.viewID = new NetworkViewID { id = nextViewID++ };
			return o;
		}
		public static void Destroy(GameObject go) { Object.Destroy(go); }
		public static void DestroyPlayerObjects(NetworkPlayer p) { }
		public static void RemoveRPCs(NetworkPlayer p) { }
		public static int GetAveragePing(NetworkPlayer p) { return 0; }
		public static bool HavePublicAddress() { return false; }
		public static ConnectionTesterStatus TestConnection() { return ConnectionTesterStatus.LimitedNATPunchthroughPortRestricted; }
		public static ConnectionTesterStatus TestConnection(bool forceTest) { return TestConnection(); }
		public static ConnectionTesterStatus TestConnectionNAT() { return TestConnection(); }
	}

	public class HostData
	{
		public string gameName = "";
		public string[] ip = new string[0];
		public int port;
		public int connectedPlayers;
	}

	public static class MasterServer
	{
		public static string ipAddress = "127.0.0.1";
		public static void RegisterHost(string gameType, string gameName) { }
		public static void UnregisterHost() { }
		public static void RequestHostList(string gameType) { }
		public static HostData[] PollHostList() { return new HostData[0]; }
		public static void ClearHostList() { }
	}

	public class Ping
	{
		public Ping(string address) { }
		public bool isDone { get { return false; } }
		public int time { get { return -1; } }
	}
}

// Stand-in for Unity's MasterServer (the lobby's list of hosted games), HostData and MasterServerEvent.
// It talks over TCP to the program in stubs/MasterServer, at ipAddress:port, with the framing of Wire.cs.
// One connection is opened when first needed and kept; the master server forgets this game's registration when
// the connection closes. Answers reach the scripts on the main thread, at the start of a frame.
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public enum MasterServerEvent { RegistrationFailedGameName = 0, RegistrationFailedGameType = 1, RegistrationFailedNoServer = 2, RegistrationSucceeded = 3, HostListReceived = 4 }

	/// <summary>One game of the master server's list.</summary>
	public class HostData
	{
		public string gameName = "";
		public string[] ip = new string[0];
		public int port;
		/// <summary>Players in the game, the server included.</summary>
		public int connectedPlayers;
	}

	public static class MasterServer
	{
		public static string ipAddress = "127.0.0.1";
		public static int port = 23466;

		static Link link;
		static string linkAddress;
		static int linkPort;
		static int generation;
		static HostData[] hosts = new HostData[0];
		static string registeredType, registeredName;

		/// <summary>Lists this server's game (its port and player counts; the master server sees its address).
		/// OnMasterServerEvent(RegistrationSucceeded) follows, or a RegistrationFailed... event.</summary>
		public static void RegisterHost(string gameType, string gameName)
		{
			if (!Network.isServer)
			{
				Network.Post(() => Engine.Broadcast("OnMasterServerEvent", MasterServerEvent.RegistrationFailedNoServer));
				return;
			}
			registeredType = gameType ?? "";
			registeredName = gameName ?? "";
			SendRegistration(false);
		}

		public static void UnregisterHost()
		{
			if (registeredType == null) return;
			registeredType = registeredName = null;
			if (link != null) link.Send(Wire.Frame(Wire.MsUnregister, null));
		}

		/// <summary>Asks for the games of that type; OnMasterServerEvent(HostListReceived) follows when they arrive.</summary>
		public static void RequestHostList(string gameType)
		{
			Channel().Send(Wire.Frame(Wire.MsRequestList, w => w.Write(gameType ?? "")));
		}

		/// <summary>The last list received.</summary>
		public static HostData[] PollHostList() { return hosts.ToArray(); }

		public static void ClearHostList() { hosts = new HostData[0]; }

		// ---- told by Network ----

		internal static void PlayerCountChanged()
		{
			if (registeredType != null && link != null) SendRegistration(true);
		}

		internal static void ServerStopped() { UnregisterHost(); }

		// ---- connection ----

		static void SendRegistration(bool update)
		{
			string type = registeredType, name = registeredName;
			int players = Network.connections.Length + 1, limit = Network.maximumConnections + 1, gamePort = Network.serverPort;
			Channel().Send(Wire.Frame(Wire.MsRegister, w =>
			{
				w.Write(type); w.Write(name); w.Write(gamePort); w.Write(players); w.Write(limit); w.Write(update);
			}));
		}

		static Link Channel()
		{
			if (link != null && linkAddress == ipAddress && linkPort == port) return link;
			if (link != null) link.Close();
			int g = ++generation;
			Link l = new Link(ipAddress, port);
			l.failed = x => Network.Post(() =>
			{
				if (g != generation) return;
				link = null;
				registeredType = registeredName = null;
				Engine.Broadcast("OnFailedToConnectToMasterServer", NetworkConnectionError.ConnectionFailed);
			});
			l.closed = x => Network.Post(() =>
			{
				if (g != generation) return;
				link = null;
				registeredType = registeredName = null;
			});
			l.received = (x, p) => Network.Post(() => { if (g == generation) Received(p); });
			link = l;
			linkAddress = ipAddress;
			linkPort = port;
			l.Start();
			return l;
		}

		static void Received(byte[] p)
		{
			BinaryReader r = Wire.Reader(p);
			if (p[0] == Wire.MsRegisterResult)
			{
				MasterServerEvent e = (MasterServerEvent)r.ReadInt32();
				if (e != MasterServerEvent.RegistrationSucceeded) registeredType = registeredName = null;
				Engine.Broadcast("OnMasterServerEvent", e);
			}
			else if (p[0] == Wire.MsHostList)
			{
				r.ReadString();
				HostData[] list = new HostData[r.ReadInt32()];
				for (int i = 0; i < list.Length; i++)
				{
					list[i] = new HostData { gameName = r.ReadString(), ip = new[] { r.ReadString() }, port = r.ReadInt32(), connectedPlayers = r.ReadInt32() };
					r.ReadInt32();
				}
				hosts = list;
				Engine.Broadcast("OnMasterServerEvent", MasterServerEvent.HostListReceived);
			}
		}
	}
}

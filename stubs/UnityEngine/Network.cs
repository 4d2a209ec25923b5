// Stand-in for Unity's legacy networking (Network, NetworkView, [RPC], RPCMode, BitStream, NetworkPlayer,
// NetworkViewID, NetworkMessageInfo, the connection tests and Ping), working over TCP on this machine.
// Unity's topology is kept: clients talk only to the server, which relays to the other clients and keeps the
// buffered calls (network instantiations, buffered RPCs) that a new client receives when it joins.
// All socket I/O runs on background threads; every message reaches the scripts on the main thread, at the start
// of a frame (Engine.BeforeFrame).
// Wire: each message is a frame: a 4-byte little-endian length, then the payload: one type byte and the fields
// written by BinaryWriter (little-endian numbers, strings with a 7-bit length prefix, UTF-8):
//   1 welcome(int playerId, double serverTime)      server to a new client, then the buffered frames
//   2 refuse(int NetworkConnectionError)             server to a client it does not take (full)
//   3 bye()                                          a clean disconnect, before the connection closes
//   4 ping(long ticks), 5 pong(long ticks, double networkTime)   each second, both ways
//   6 instantiate(int viewId, int owner, string prefab, 3 floats position, 4 floats rotation, int group, double time)
//   7 destroy(int viewId, int sender)
//   8 rpc(int viewId, string name, int sender, double time, byte to: 0 server/1 others/2 one player, int player,
//         bool buffered, int count, count x (byte tag i/f/s/b/v/n/p, value))
//   9 state(int viewId, int sender, double time, int length, bytes)
// The host registers the network prefabs by name with Network.RegisterPrefab before any peer instantiates them,
// and may give the game's fixed port (25001) another port of this machine (gamePortHere), so that runs side by side
// do not collide.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public enum NetworkConnectionError
	{
		NoError = 0, ConnectionFailed = 15, TooManyConnectedPlayers = 18, AlreadyConnectedToServer = 16,
		CreateSocketOrThreadFailure = -2, IncorrectParameters = -3, EmptyConnectTarget = -4
	}
	public enum NetworkDisconnection { LostConnection = 20, Disconnected = 19 }
	public enum RPCMode { Server = 0, Others = 1, OthersBuffered = 5, All = 2, AllBuffered = 6 }
	public enum ConnectionTesterStatus
	{
		Error = -2, Undetermined = -1, PublicIPIsConnectable = 0, PublicIPPortBlocked = 1, PublicIPNoServerStarted = 2,
		LimitedNATPunchthroughPortRestricted = 3, LimitedNATPunchthroughSymmetric = 4, NATpunchthroughFullCone = 5,
		NATpunchthroughAddressRestrictedCone = 6
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RPC : Attribute { }

	/// <summary>A peer of the game: the server is 0, clients get 1, 2, ... from the server.</summary>
	public struct NetworkPlayer
	{
		internal int id;
		internal NetworkPlayer(int id) { this.id = id; }
		/// <summary>This machine's address for the local player, the address seen on the connection for the others.</summary>
		public string ipAddress { get { return Network.AddressOf(id); } }
		public static bool operator ==(NetworkPlayer a, NetworkPlayer b) { return a.id == b.id; }
		public static bool operator !=(NetworkPlayer a, NetworkPlayer b) { return a.id != b.id; }
		public override bool Equals(object o) { return o is NetworkPlayer && ((NetworkPlayer)o).id == id; }
		public override int GetHashCode() { return id; }
		public override string ToString() { return id.ToString(); }
	}

	/// <summary>Names a NetworkView on every peer. The owner's player id is in the high bits, so ids never clash.</summary>
	public struct NetworkViewID
	{
		internal int id;
		public static bool operator ==(NetworkViewID a, NetworkViewID b) { return a.id == b.id; }
		public static bool operator !=(NetworkViewID a, NetworkViewID b) { return a.id != b.id; }
		public override bool Equals(object o) { return o is NetworkViewID && ((NetworkViewID)o).id == id; }
		public override int GetHashCode() { return id; }
		public override string ToString() { return "AllocatedID: " + id; }
	}

	public struct NetworkMessageInfo
	{
		public NetworkPlayer sender;
		/// <summary>The sender's Network.time when it sent the message.</summary>
		public double timestamp;
	}

	/// <summary>The data of one state update: the owner writes it, the other peers read it in the same order.</summary>
	public class BitStream
	{
		public bool isWriting;
		internal readonly List<byte> data = new List<byte>();
		int readPosition;

		public BitStream() { }
		internal BitStream(byte[] received) { data.AddRange(received); }

		public void Serialize(ref int value)
		{
			if (isWriting) data.AddRange(BitConverter.GetBytes(value));
			else value = readPosition + 4 <= data.Count ? BitConverter.ToInt32(Take(4), 0) : 0;
		}
		public void Serialize(ref short value)
		{
			if (isWriting) data.AddRange(BitConverter.GetBytes(value));
			else value = readPosition + 2 <= data.Count ? BitConverter.ToInt16(Take(2), 0) : (short)0;
		}
		byte[] Take(int n)
		{
			byte[] b = data.GetRange(readPosition, n).ToArray();
			readPosition += n;
			return b;
		}
	}

	public class NetworkView : Behaviour
	{
		public NetworkViewID viewID;
		/// <summary>The component whose OnSerializeNetworkView(BitStream, NetworkMessageInfo) carries the state.</summary>
		public Component observed;
		internal int owner;
		internal int group;

		/// <summary>Calls the [RPC] method `name` on this object's scripts on the peers that `mode` names.</summary>
		public void RPC(string name, RPCMode mode, params object[] args)
		{
			Network.SendRPC(this, name, mode, null, args);
		}
		/// <summary>Calls the [RPC] method `name` on this object's scripts on one peer.</summary>
		public void RPC(string name, NetworkPlayer target, params object[] args)
		{
			Network.SendRPC(this, name, RPCMode.Server, target, args);
		}

		/// <summary>Calls the [RPC] method on the scripts of this object; adds the NetworkMessageInfo when the method takes one more parameter.</summary>
		internal void Invoke(string name, object[] args, NetworkMessageInfo info)
		{
			bool found = false;
			foreach (MonoBehaviour mb in gameObject.components.OfType<MonoBehaviour>().ToArray())
			{
				if (mb.destroyed) continue;
				MethodInfo m = Network.RPCMethod(mb.GetType(), name);
				if (m == null) continue;
				found = true;
				ParameterInfo[] ps = m.GetParameters();
				object[] a = args;
				if (ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(NetworkMessageInfo))
					a = args.Concat(new object[] { info }).ToArray();
				if (ps.Length != a.Length)
				{
					Debug.LogError("RPC call failed: " + mb.GetType().Name + "." + name + " takes " + ps.Length + " parameters, " + args.Length + " were sent");
					continue;
				}
				try { m.Invoke(mb, a); }
				catch (ArgumentException e) { Debug.LogError("RPC call failed: " + mb.GetType().Name + "." + name + ": " + e.Message); }
				catch (TargetInvocationException e) { Debug.LogError("Exception in RPC " + mb.GetType().Name + "." + name + ": " + e.InnerException); }
			}
			if (!found) Debug.LogError("RPC call failed because the function '" + name + "' does not exist in any script attached to '" + gameObject.name + "'");
		}
	}

	/// <summary>One TCP connection: a writer thread (connects first when made from an address, then sends the
	/// queued frames and a ping each second) and a reader thread (answers pings, hands the other frames on).</summary>
	internal sealed class Link
	{
		TcpClient tcp;
		NetworkStream stream;
		readonly string host;
		readonly int port;
		readonly BlockingCollection<byte[]> outbox = new BlockingCollection<byte[]>();
		readonly ManualResetEventSlim readerDone = new ManualResetEventSlim(false);
		volatile bool closing;
		readonly object pingLock = new object();
		readonly Queue<double> roundTrips = new Queue<double>();

		internal int id;
		internal string remoteAddress = "", localAddress = "";
		internal bool sendPings;
		internal volatile int averagePing = -1;
		internal volatile bool saidBye;
		/// <summary>Reader thread: each frame but pings and pongs.</summary>
		internal Action<Link, byte[]> received;
		/// <summary>Writer thread: the connection is made (before any frame is read).</summary>
		internal Action<Link> connected;
		/// <summary>Writer thread: connecting failed.</summary>
		internal Action<Link> failed;
		/// <summary>Reader thread: the other side closed or the connection dropped (not after our own Close).</summary>
		internal Action<Link> closed;
		/// <summary>Reader thread: a pong with the other side's Network.time and the round trip in seconds.</summary>
		internal Action<double, double> timeSample;

		internal Link(TcpClient accepted) { tcp = accepted; }
		internal Link(string host, int port) { this.host = host; this.port = port; }

		internal void Start()
		{
			new Thread(WriteLoop) { IsBackground = true, Name = "net-write" }.Start();
		}

		internal void Send(byte[] frame)
		{
			if (outbox.IsAddingCompleted) return;
			try { outbox.Add(frame); }
			catch (InvalidOperationException) { }
		}

		/// <summary>Sends what is queued, then closes; no callback follows.</summary>
		internal void Close()
		{
			closing = true;
			outbox.CompleteAdding();
		}

		void WriteLoop()
		{
			try
			{
				if (tcp == null)
				{
					try
					{
						tcp = new TcpClient();
						Task t = tcp.ConnectAsync(host, port);
						if (!t.Wait(5000)) throw new TimeoutException();
					}
					catch (Exception)
					{
						if (!closing && failed != null) failed(this);
						return;
					}
				}
				tcp.NoDelay = true;
				stream = tcp.GetStream();
				remoteAddress = ((IPEndPoint)tcp.Client.RemoteEndPoint).Address.MapToIPv4().ToString();
				localAddress = ((IPEndPoint)tcp.Client.LocalEndPoint).Address.MapToIPv4().ToString();
				if (closing) return;
				if (connected != null) connected(this);
				new Thread(ReadLoop) { IsBackground = true, Name = "net-read" }.Start();
				long lastPing = 0;
				while (!outbox.IsCompleted)
				{
					if (outbox.TryTake(out byte[] frame, 100)) stream.Write(frame, 0, frame.Length);
					if (sendPings && !closing && Stopwatch.GetElapsedTime(lastPing).TotalMilliseconds >= 1000)
					{
						lastPing = Stopwatch.GetTimestamp();
						byte[] ping = Wire.Frame(Wire.Ping, w => w.Write(lastPing));
						stream.Write(ping, 0, ping.Length);
					}
				}
				// Graceful close: our side is done; wait a little for the other side to close its own.
				tcp.Client.Shutdown(SocketShutdown.Send);
				readerDone.Wait(2000);
			}
			catch (Exception) { }
			finally
			{
				if (tcp != null) tcp.Close();
			}
		}

		void ReadLoop()
		{
			try
			{
				while (true)
				{
					byte[] p = Wire.Read(stream);
					if (p == null) break;
					if (p[0] == Wire.Ping)
					{
						long ticks = BitConverter.ToInt64(p, 1);
						Send(Wire.Frame(Wire.Pong, w => { w.Write(ticks); w.Write(Network.time); }));
					}
					else if (p[0] == Wire.Pong)
					{
						double rtt = Stopwatch.GetElapsedTime(BitConverter.ToInt64(p, 1)).TotalSeconds;
						double remoteTime = BitConverter.ToDouble(p, 9);
						lock (pingLock)
						{
							roundTrips.Enqueue(rtt);
							if (roundTrips.Count > 5) roundTrips.Dequeue();
							averagePing = (int)Math.Round(roundTrips.Average() * 1000.0);
						}
						if (timeSample != null) timeSample(remoteTime, rtt);
					}
					else if (received != null) received(this, p);
				}
			}
			catch (Exception) { }
			readerDone.Set();
			if (!closing)
			{
				closing = true;
				outbox.CompleteAdding();
				if (closed != null) closed(this);
			}
		}
	}

	public static class Network
	{
		enum PeerType { Disconnected, Server, Connecting, Client }

		/// <summary>The game's fixed port (Connection listens and connects there); a Ping falls back to it when ICMP is
		/// not allowed.</summary>
		internal const int GamePort = 25001;
		/// <summary>A host setting: the port of this machine that stands for the game's fixed port, so that runs side by
		/// side each have their own. A server asked to listen on 25001 listens there; a connection or a Ping to 25001
		/// goes there. Other ports are taken as they are.</summary>
		public static int gamePortHere = GamePort;
		internal static int Here(int port) { return port == GamePort ? gamePortHere : port; }
		/// <summary>State updates are sent every this many frames (15 a second with a 1/30 s step, Unity's default rate).</summary>
		internal const int StateFrames = 2;

		static PeerType peerType = PeerType.Disconnected;
		static int session;                  // bumped by every start and stop; events of an older session are dropped
		static int myId;
		static int maxConnections;
		static int listenPort;
		static TcpListener listener;
		static Link serverLink;              // on a client
		static readonly Dictionary<int, Link> clients = new Dictionary<int, Link>();   // on the server
		static int nextPlayerId = 1;
		static readonly Dictionary<int, string> addresses = new Dictionary<int, string>();
		static readonly Dictionary<int, NetworkView> views = new Dictionary<int, NetworkView>();
		static int nextViewNumber = 1;
		static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		static readonly ConcurrentQueue<Action> inbox = new ConcurrentQueue<Action>();
		static readonly object offsetLock = new object();
		static readonly Queue<double> offsetSamples = new Queue<double>();
		static double timeOffset;

		class Buffered { public int viewId; public int sender; public byte[] frame; }
		static readonly List<Buffered> buffer = new List<Buffered>();   // on the server, replayed to each new client

		static Network()
		{
			Engine.BeforeFrame += Pump;
		}

		// ---- the public API ----

		/// <summary>The host registers each prefab that the scripts give to Network.Instantiate, so that the other
		/// peers can make the same object: prefabs are matched by name (a GameObject, or any component of one).</summary>
		public static void RegisterPrefab(Object prefab)
		{
			GameObject go = prefab as GameObject ?? ((Component)prefab).gameObject;
			prefabs[go.name] = go;
		}

		public static NetworkPlayer player { get { return new NetworkPlayer(myId); } }

		/// <summary>One clock for all peers: the server's Time.time; a client adds the offset measured against the server.</summary>
		public static double time
		{
			get { return peerType == PeerType.Client ? Time.time + timeOffset : Time.time; }
		}

		/// <summary>A server runs or a connection is being made or is up: the host should then run its frames in real
		/// time, since Network.time and the state timestamps follow each peer's frame clock.</summary>
		internal static bool active { get { return peerType != PeerType.Disconnected; } }
		internal static bool isServer { get { return peerType == PeerType.Server; } }
		internal static bool isClient { get { return peerType == PeerType.Client; } }
		internal static NetworkPlayer[] connections
		{
			get
			{
				if (peerType == PeerType.Server) return clients.Keys.Select(id => new NetworkPlayer(id)).ToArray();
				if (peerType == PeerType.Client) return new[] { new NetworkPlayer(0) };
				return new NetworkPlayer[0];
			}
		}
		internal static int maximumConnections { get { return maxConnections; } }
		internal static int serverPort { get { return listenPort; } }

		public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
		{
			if (peerType != PeerType.Disconnected)
			{
				Debug.LogError("Network.InitializeServer: already " + (peerType == PeerType.Server ? "a server" : "connected") + "; call Network.Disconnect first");
				return NetworkConnectionError.AlreadyConnectedToServer;
			}
			listenPort = Here(listenPort);
			TcpListener l = new TcpListener(IPAddress.Any, listenPort);
			try { l.Start(); }
			catch (SocketException e)
			{
				Debug.LogError("Failed to initialize network interface. Is the listen port already in use? (" + e.Message + ")");
				return NetworkConnectionError.CreateSocketOrThreadFailure;
			}
			session++;
			int s = session;
			listener = l;
			peerType = PeerType.Server;
			myId = 0;
			nextPlayerId = 1;
			maxConnections = connections;
			Network.listenPort = listenPort;
			addresses.Clear();
			addresses[0] = LocalAddress();
			new Thread(() => AcceptLoop(l, s)) { IsBackground = true, Name = "net-accept" }.Start();
			Post(s, () => Engine.Broadcast("OnServerInitialized"));
			return NetworkConnectionError.NoError;
		}

		public static NetworkConnectionError Connect(HostData host)
		{
			if (host == null || host.ip == null || host.ip.Length == 0) return NetworkConnectionError.EmptyConnectTarget;
			return Connect(host.ip[0], host.port);
		}

		public static NetworkConnectionError Connect(string ip, int port)
		{
			if (peerType != PeerType.Disconnected) return NetworkConnectionError.AlreadyConnectedToServer;
			if (string.IsNullOrEmpty(ip)) return NetworkConnectionError.EmptyConnectTarget;
			if (port <= 0 || port > 65535) return NetworkConnectionError.IncorrectParameters;
			port = Here(port);
			session++;
			int s = session;
			peerType = PeerType.Connecting;
			Link link = new Link(ip, port) { sendPings = true };
			serverLink = link;
			link.failed = l => Post(s, () =>
			{
				Reset();
				Engine.Broadcast("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
			});
			link.received = (l, p) => Post(s, () => FromServer(l, p));
			link.closed = l => Post(s, () => ServerClosed(l));
			link.timeSample = TimeSample;
			link.Start();
			return NetworkConnectionError.NoError;
		}

		/// <summary>Closes the connection (a client) or all of them (the server). Like Unity, the local scripts get
		/// OnDisconnectedFromServer(Disconnected) at once when a connection was up.</summary>
		public static void Disconnect()
		{
			PeerType was = peerType;
			if (was == PeerType.Disconnected) return;
			byte[] bye = Wire.Frame(Wire.Bye, null);
			if (was == PeerType.Server)
			{
				listener.Stop();
				foreach (Link c in clients.Values) { c.Send(bye); c.Close(); }
				MasterServer.ServerStopped();
			}
			else if (serverLink != null)
			{
				if (was == PeerType.Client) serverLink.Send(bye);
				serverLink.Close();
			}
			Reset();
			if (was == PeerType.Server || was == PeerType.Client)
				Engine.Broadcast("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
		}

		/// <summary>Instantiates here and on every peer (by prefab name, same viewID, owner = this peer); the server
		/// keeps the call for clients that join later.</summary>
		public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
		{
			if (peerType != PeerType.Server && peerType != PeerType.Client)
			{
				Debug.LogError("Failed Network.Instantiate because we are not connected.");
				return null;
			}
			GameObject source = prefab as GameObject ?? ((Component)prefab).gameObject;
			if (!source.GetComponent<NetworkView>())
			{
				Debug.LogError("Network.Instantiate: the prefab '" + source.name + "' has no NetworkView");
				return Object.Instantiate(prefab, position, rotation);
			}
			if (!prefabs.ContainsKey(source.name)) prefabs[source.name] = source;
			int viewId = (myId << 20) | nextViewNumber++;
			double t = time;
			byte[] frame = Wire.Frame(Wire.Instantiate, w =>
			{
				w.Write(viewId); w.Write(myId); w.Write(source.name);
				w.Write(position.x); w.Write(position.y); w.Write(position.z);
				w.Write(rotation.x); w.Write(rotation.y); w.Write(rotation.z); w.Write(rotation.w);
				w.Write(group); w.Write(t);
			});
			Object made = InstantiateView(prefab, position, rotation, viewId, myId, group);
			GameObject go = made as GameObject ?? ((Component)made).gameObject;
			if (peerType == PeerType.Server)
			{
				buffer.Add(new Buffered { viewId = viewId, sender = myId, frame = frame });
				foreach (Link c in clients.Values) c.Send(frame);
			}
			else serverLink.Send(frame);
			CallOnNetworkInstantiate(go, new NetworkMessageInfo { sender = player, timestamp = t });
			return made;
		}

		/// <summary>Destroys the object here and on every peer.</summary>
		public static void Destroy(GameObject go)
		{
			if (!go) return;
			NetworkView view = go.GetComponent<NetworkView>();
			if (view == null || view.viewID.id == 0 || peerType == PeerType.Disconnected || peerType == PeerType.Connecting)
			{
				Object.Destroy(go);
				return;
			}
			int viewId = view.viewID.id;
			byte[] frame = Wire.Frame(Wire.Destroy, w => { w.Write(viewId); w.Write(myId); });
			DestroyView(viewId);
			Object.Destroy(go);
			if (peerType == PeerType.Server) foreach (Link c in clients.Values) c.Send(frame);
			else serverLink.Send(frame);
		}

		/// <summary>Destroys, on every peer, the objects that this player network-instantiated.</summary>
		public static void DestroyPlayerObjects(NetworkPlayer p)
		{
			foreach (NetworkView v in views.Values.ToArray())
				if (v && v.owner == p.id) Destroy(v.gameObject);
		}

		/// <summary>Forgets the buffered calls (RPCs and instantiations) that this player sent.</summary>
		public static void RemoveRPCs(NetworkPlayer p)
		{
			buffer.RemoveAll(b => b.sender == p.id);
		}

		/// <summary>The measured round trip to that peer in milliseconds (the mean of the last pings), or -1.</summary>
		public static int GetAveragePing(NetworkPlayer p)
		{
			if (peerType == PeerType.Client && p.id == 0 && serverLink != null) return serverLink.averagePing;
			if (peerType == PeerType.Server && clients.TryGetValue(p.id, out Link c)) return c.averagePing;
			return -1;
		}

		/// <summary>True when a network interface of this machine has a public (globally routable) IPv4 address.</summary>
		public static bool HavePublicAddress() { return PublicAddress() != null; }

		public static ConnectionTesterStatus TestConnection() { return RunTest(false, false); }
		public static ConnectionTesterStatus TestConnection(bool forceTest) { return RunTest(forceTest, false); }
		public static ConnectionTesterStatus TestConnectionNAT() { return RunTest(false, true); }

		// ---- frame pump (main thread) ----

		/// <summary>Queues work for the main thread; dropped if the session it belongs to has ended.</summary>
		internal static void Post(int s, Action a)
		{
			inbox.Enqueue(() => { if (s == session) a(); });
		}
		/// <summary>Queues work for the main thread, whatever the session.</summary>
		internal static void Post(Action a) { inbox.Enqueue(a); }

		static void Pump()
		{
			// What arrived before this frame; what the handlers queue now waits for the next frame.
			for (int n = inbox.Count; n > 0 && inbox.TryDequeue(out Action a); n--)
			{
				try { a(); }
				catch (Exception e) { Debug.LogError("Network: " + e); }
			}
			if ((peerType == PeerType.Server || peerType == PeerType.Client) && Time.frameCount % StateFrames == 0)
				SendState();
		}

		static void Reset()
		{
			session++;
			peerType = PeerType.Disconnected;
			listener = null;
			serverLink = null;
			clients.Clear();
			buffer.Clear();
			views.Clear();
			addresses.Clear();
			myId = 0;
			timeOffset = 0;
			lock (offsetLock) offsetSamples.Clear();
		}

		// ---- server side ----

		static void AcceptLoop(TcpListener l, int s)
		{
			while (true)
			{
				TcpClient tcp;
				try { tcp = l.AcceptTcpClient(); }
				catch (Exception) { return; }
				Link link = new Link(tcp) { sendPings = true };
				link.received = (c, p) => Post(s, () => FromClient(c, p));
				link.closed = c => Post(s, () => ClientClosed(c));
				link.connected = c => Post(() =>
				{
					if (s == session) Accept(c);
					else c.Close();
				});
				link.Start();
			}
		}

		static void Accept(Link link)
		{
			if (clients.Count >= maxConnections)
			{
				link.Send(Wire.Frame(Wire.Refuse, w => w.Write((int)NetworkConnectionError.TooManyConnectedPlayers)));
				link.Close();
				return;
			}
			int id = nextPlayerId++;
			link.id = id;
			clients[id] = link;
			addresses[id] = link.remoteAddress;
			double t = time;
			link.Send(Wire.Frame(Wire.Welcome, w => { w.Write(id); w.Write(t); }));
			foreach (Buffered b in buffer) link.Send(b.frame);
			Engine.Broadcast("OnPlayerConnected", new NetworkPlayer(id));
			MasterServer.PlayerCountChanged();
		}

		static void ClientClosed(Link link)
		{
			if (!clients.TryGetValue(link.id, out Link known) || known != link) return;
			clients.Remove(link.id);
			Engine.Broadcast("OnPlayerDisconnected", new NetworkPlayer(link.id));
			MasterServer.PlayerCountChanged();
		}

		static void FromClient(Link link, byte[] p)
		{
			if (!clients.TryGetValue(link.id, out Link known) || known != link) return;
			BinaryReader r = Wire.Reader(p);
			switch (p[0])
			{
				case Wire.Bye:
					link.saidBye = true;
					break;
				case Wire.Instantiate:
				{
					int viewId = r.ReadInt32();
					ApplyInstantiate(p);
					buffer.Add(new Buffered { viewId = viewId, sender = link.id, frame = Wire.Frame(p) });
					Relay(p, link.id);
					break;
				}
				case Wire.Destroy:
				{
					int viewId = r.ReadInt32();
					ApplyDestroy(viewId);
					Relay(p, link.id);
					break;
				}
				case Wire.Rpc:
				{
					int viewId = r.ReadInt32();
					string name = r.ReadString();
					r.ReadInt32();
					double t = r.ReadDouble();
					byte dest = r.ReadByte();
					int target = r.ReadInt32();
					bool buffered = r.ReadBoolean();
					object[] args = ReadArgs(r);
					NetworkMessageInfo info = new NetworkMessageInfo { sender = new NetworkPlayer(link.id), timestamp = t };
					if (dest == DestServer || dest == DestOthers || dest == DestPlayer && target == 0)
						InvokeRPC(viewId, name, args, info);
					if (dest == DestOthers)
					{
						Relay(p, link.id);
						if (buffered) buffer.Add(new Buffered { viewId = viewId, sender = link.id, frame = Wire.Frame(p) });
					}
					else if (dest == DestPlayer && target != 0 && clients.TryGetValue(target, out Link to))
						to.Send(Wire.Frame(p));
					break;
				}
				case Wire.State:
					ApplyState(p);
					Relay(p, link.id);
					break;
			}
		}

		static void Relay(byte[] payload, int except)
		{
			byte[] frame = null;
			foreach (Link c in clients.Values)
				if (c.id != except) c.Send(frame = frame ?? Wire.Frame(payload));
		}

		// ---- client side ----

		static void FromServer(Link link, byte[] p)
		{
			if (link != serverLink) return;
			BinaryReader r = Wire.Reader(p);
			switch (p[0])
			{
				case Wire.Welcome:
				{
					myId = r.ReadInt32();
					double serverTime = r.ReadDouble();
					lock (offsetLock)
					{
						offsetSamples.Clear();
						offsetSamples.Enqueue(serverTime - Time.time);
						timeOffset = serverTime - Time.time;
					}
					peerType = PeerType.Client;
					addresses.Clear();
					addresses[0] = link.remoteAddress;
					addresses[myId] = link.localAddress;
					Engine.Broadcast("OnConnectedToServer");
					break;
				}
				case Wire.Refuse:
				{
					NetworkConnectionError error = (NetworkConnectionError)r.ReadInt32();
					link.Close();
					Reset();
					Engine.Broadcast("OnFailedToConnect", error);
					break;
				}
				case Wire.Bye:
					link.saidBye = true;
					break;
				case Wire.Instantiate:
					ApplyInstantiate(p);
					break;
				case Wire.Destroy:
					ApplyDestroy(r.ReadInt32());
					break;
				case Wire.Rpc:
				{
					int viewId = r.ReadInt32();
					string name = r.ReadString();
					int sender = r.ReadInt32();
					double t = r.ReadDouble();
					r.ReadByte(); r.ReadInt32(); r.ReadBoolean();
					object[] args = ReadArgs(r);
					InvokeRPC(viewId, name, args, new NetworkMessageInfo { sender = new NetworkPlayer(sender), timestamp = t });
					break;
				}
				case Wire.State:
					ApplyState(p);
					break;
			}
		}

		static void ServerClosed(Link link)
		{
			if (link != serverLink) return;
			PeerType was = peerType;
			Reset();
			if (was == PeerType.Connecting)
				Engine.Broadcast("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
			else
				Engine.Broadcast("OnDisconnectedFromServer", link.saidBye ? NetworkDisconnection.Disconnected : NetworkDisconnection.LostConnection);
		}

		/// <summary>Reader thread: a pong from the server; keeps the mean of the last offsets between the clocks.</summary>
		static void TimeSample(double serverTime, double roundTrip)
		{
			lock (offsetLock)
			{
				offsetSamples.Enqueue(serverTime + roundTrip / 2 - Time.time);
				if (offsetSamples.Count > 8) offsetSamples.Dequeue();
				timeOffset = offsetSamples.Average();
			}
		}

		// ---- objects, RPCs and state, both sides ----

		/// <summary>Instantiates the prefab with its NetworkView already set up (viewID, owner, group), as early as
		/// the scripts' Awake: the clone copies them from the prefab, which then gets its own values back.</summary>
		static Object InstantiateView(Object prefab, Vector3 position, Quaternion rotation, int viewId, int owner, int group)
		{
			GameObject source = prefab as GameObject ?? ((Component)prefab).gameObject;
			NetworkView pv = source.GetComponent<NetworkView>();
			NetworkViewID keepId = pv.viewID;
			int keepOwner = pv.owner, keepGroup = pv.group;
			pv.viewID = new NetworkViewID { id = viewId };
			pv.owner = owner;
			pv.group = group;
			Object made;
			try { made = Object.Instantiate(prefab, position, rotation); }
			finally
			{
				pv.viewID = keepId;
				pv.owner = keepOwner;
				pv.group = keepGroup;
			}
			GameObject go = made as GameObject ?? ((Component)made).gameObject;
			views[viewId] = go.GetComponent<NetworkView>();
			return made;
		}

		static void CallOnNetworkInstantiate(GameObject go, NetworkMessageInfo info)
		{
			foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray())
				if (!mb.destroyed) Engine.Call(mb, "OnNetworkInstantiate", info);
		}

		static void ApplyInstantiate(byte[] p)
		{
			BinaryReader r = Wire.Reader(p);
			int viewId = r.ReadInt32();
			int owner = r.ReadInt32();
			string prefabName = r.ReadString();
			Vector3 position = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
			Quaternion rotation = new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
			int group = r.ReadInt32();
			double t = r.ReadDouble();
			if (!prefabs.TryGetValue(prefabName, out GameObject prefab) || !prefab)
			{
				Debug.LogError("Network.Instantiate: no network prefab named '" + prefabName + "' is registered (Network.RegisterPrefab)");
				return;
			}
			GameObject go = (GameObject)InstantiateView(prefab, position, rotation, viewId, owner, group);
			CallOnNetworkInstantiate(go, new NetworkMessageInfo { sender = new NetworkPlayer(owner), timestamp = t });
		}

		static void ApplyDestroy(int viewId)
		{
			if (views.TryGetValue(viewId, out NetworkView view) && view) Object.Destroy(view.gameObject);
			DestroyView(viewId);
		}

		static void DestroyView(int viewId)
		{
			views.Remove(viewId);
			buffer.RemoveAll(b => b.viewId == viewId);
		}

		const byte DestServer = 0, DestOthers = 1, DestPlayer = 2;

		internal static void SendRPC(NetworkView view, string name, RPCMode mode, NetworkPlayer? target, object[] args)
		{
			if (peerType != PeerType.Server && peerType != PeerType.Client)
			{
				Debug.LogError("Can't send RPC function '" + name + "' since no connection was started.");
				return;
			}
			if (view.viewID.id == 0 || !views.ContainsKey(view.viewID.id))
			{
				Debug.LogError("Can't send RPC function '" + name + "': the NetworkView of '" + view.gameObject.name + "' has no network view ID");
				return;
			}
			if (args == null) args = new object[0];
			foreach (object a in args)
				if (!Sendable(a))
				{
					Debug.LogError("Can't send RPC function '" + name + "': arguments of type " + (a == null ? "null" : a.GetType().Name) + " are not supported");
					return;
				}
			int viewId = view.viewID.id;
			double t = time;
			NetworkMessageInfo local = new NetworkMessageInfo { sender = player, timestamp = t };
			bool buffered = mode == RPCMode.OthersBuffered || mode == RPCMode.AllBuffered;
			byte dest;
			int to = 0;
			bool here;
			if (target.HasValue)
			{
				to = target.Value.id;
				dest = DestPlayer;
				here = to == myId;
			}
			else if (mode == RPCMode.Server)
			{
				dest = DestServer;
				here = peerType == PeerType.Server;
			}
			else
			{
				dest = DestOthers;
				here = mode == RPCMode.All || mode == RPCMode.AllBuffered;
			}
			byte[] frame = Wire.Frame(Wire.Rpc, w =>
			{
				w.Write(viewId); w.Write(name); w.Write(myId); w.Write(t);
				w.Write(dest); w.Write(to); w.Write(buffered);
				w.Write(args.Length);
				foreach (object a in args) WriteArg(w, a);
			});
			if (peerType == PeerType.Server)
			{
				if (dest == DestOthers)
				{
					foreach (Link c in clients.Values) c.Send(frame);
					if (buffered) buffer.Add(new Buffered { viewId = viewId, sender = myId, frame = frame });
				}
				else if (dest == DestPlayer && to != myId)
				{
					if (clients.TryGetValue(to, out Link c)) c.Send(frame);
					else Debug.LogError("Can't send RPC function '" + name + "': player " + to + " is not connected");
				}
			}
			else if (!(dest == DestPlayer && to == myId)) serverLink.Send(frame);
			if (here) view.Invoke(name, args, local);
		}

		static void InvokeRPC(int viewId, string name, object[] args, NetworkMessageInfo info)
		{
			if (!views.TryGetValue(viewId, out NetworkView view) || !view)
			{
				Debug.LogWarning("Could not invoke RPC function '" + name + "' because the network view 'AllocatedID: " + viewId + "' does not exist");
				return;
			}
			view.Invoke(name, args, info);
		}

		static readonly Dictionary<(Type, string), MethodInfo> rpcMethods = new Dictionary<(Type, string), MethodInfo>();

		/// <summary>The method with that name marked [RPC] on the script's type (or its base types), or null.</summary>
		internal static MethodInfo RPCMethod(Type type, string name)
		{
			if (rpcMethods.TryGetValue((type, name), out MethodInfo m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.IsDefined(typeof(RPC), false));
			rpcMethods[(type, name)] = m;
			return m;
		}

		static bool Sendable(object a)
		{
			return a is int || a is float || a is string || a is bool || a is Vector3 || a is NetworkViewID || a is NetworkPlayer;
		}

		static void WriteArg(BinaryWriter w, object a)
		{
			if (a is int) { w.Write((byte)'i'); w.Write((int)a); }
			else if (a is float) { w.Write((byte)'f'); w.Write((float)a); }
			else if (a is string) { w.Write((byte)'s'); w.Write((string)a); }
			else if (a is bool) { w.Write((byte)'b'); w.Write((bool)a); }
			else if (a is Vector3) { Vector3 v = (Vector3)a; w.Write((byte)'v'); w.Write(v.x); w.Write(v.y); w.Write(v.z); }
			else if (a is NetworkViewID) { w.Write((byte)'n'); w.Write(((NetworkViewID)a).id); }
			else { w.Write((byte)'p'); w.Write(((NetworkPlayer)a).id); }
		}

		static object[] ReadArgs(BinaryReader r)
		{
			object[] args = new object[r.ReadInt32()];
			for (int i = 0; i < args.Length; i++)
			{
				char tag = (char)r.ReadByte();
				switch (tag)
				{
					case 'i': args[i] = r.ReadInt32(); break;
					case 'f': args[i] = r.ReadSingle(); break;
					case 's': args[i] = r.ReadString(); break;
					case 'b': args[i] = r.ReadBoolean(); break;
					case 'v': args[i] = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()); break;
					case 'n': args[i] = new NetworkViewID { id = r.ReadInt32() }; break;
					case 'p': args[i] = new NetworkPlayer(r.ReadInt32()); break;
					default: throw new IOException("unknown RPC argument tag " + tag);
				}
			}
			return args;
		}

		/// <summary>Each owned NetworkView whose observed script writes something sends it to the other peers.</summary>
		static void SendState()
		{
			foreach (var pair in views.ToArray())
			{
				NetworkView view = pair.Value;
				if (!view) { views.Remove(pair.Key); continue; }
				if (view.owner != myId || !view.enabled || !view.observed) continue;
				BitStream stream = new BitStream { isWriting = true };
				double t = time;
				Engine.Call(view.observed, "OnSerializeNetworkView", stream, new NetworkMessageInfo { sender = player, timestamp = t });
				if (stream.data.Count == 0) continue;
				byte[] bytes = stream.data.ToArray();
				byte[] frame = Wire.Frame(Wire.State, w =>
				{
					w.Write(pair.Key); w.Write(myId); w.Write(t);
					w.Write(bytes.Length); w.Write(bytes);
				});
				if (peerType == PeerType.Server) foreach (Link c in clients.Values) c.Send(frame);
				else serverLink.Send(frame);
			}
		}

		static void ApplyState(byte[] p)
		{
			BinaryReader r = Wire.Reader(p);
			int viewId = r.ReadInt32();
			int sender = r.ReadInt32();
			double t = r.ReadDouble();
			byte[] bytes = r.ReadBytes(r.ReadInt32());
			if (!views.TryGetValue(viewId, out NetworkView view) || !view || !view.observed) return;
			Engine.Call(view.observed, "OnSerializeNetworkView", new BitStream(bytes), new NetworkMessageInfo { sender = new NetworkPlayer(sender), timestamp = t });
		}

		// ---- addresses and the connection test ----

		internal static string AddressOf(int id)
		{
			if (addresses.TryGetValue(id, out string a)) return a;
			return id == myId ? LocalAddress() : "";
		}

		/// <summary>This machine's IPv4 address: a public one if any, else the first non-loopback one, else 127.0.0.1.</summary>
		static string LocalAddress()
		{
			IPAddress pub = PublicAddress();
			if (pub != null) return pub.ToString();
			IPAddress any = InterfaceAddresses().FirstOrDefault(a => !IPAddress.IsLoopback(a));
			return any != null ? any.ToString() : "127.0.0.1";
		}

		static IEnumerable<IPAddress> InterfaceAddresses()
		{
			foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
			{
				if (nic.OperationalStatus != OperationalStatus.Up && nic.OperationalStatus != OperationalStatus.Unknown) continue;
				foreach (UnicastIPAddressInformation u in nic.GetIPProperties().UnicastAddresses)
					if (u.Address.AddressFamily == AddressFamily.InterNetwork) yield return u.Address;
			}
		}

		static IPAddress PublicAddress()
		{
			return InterfaceAddresses().FirstOrDefault(IsPublic);
		}

		/// <summary>False for loopback, private (RFC 1918), shared (100.64/10), link-local, documentation,
		/// benchmarking, multicast and other reserved IPv4 ranges.</summary>
		static bool IsPublic(IPAddress address)
		{
			byte[] b = address.GetAddressBytes();
			if (b.Length != 4) return false;
			int a0 = b[0], a1 = b[1], a2 = b[2];
			if (a0 == 0 || a0 == 10 || a0 == 127 || a0 >= 224) return false;
			if (a0 == 100 && a1 >= 64 && a1 < 128) return false;
			if (a0 == 169 && a1 == 254) return false;
			if (a0 == 172 && a1 >= 16 && a1 < 32) return false;
			if (a0 == 192 && a1 == 168) return false;
			if (a0 == 192 && a1 == 0 && (a2 == 0 || a2 == 2)) return false;
			if (a0 == 198 && (a1 == 18 || a1 == 19)) return false;
			if (a0 == 198 && a1 == 51 && a2 == 100) return false;
			if (a0 == 203 && a1 == 0 && a2 == 113) return false;
			return true;
		}

		static Task<ConnectionTesterStatus> test;
		static bool testIsNat;

		/// <summary>Starts a test in the background when forced, when none was made, or when the kind changes, and
		/// answers Undetermined; later calls answer Undetermined until it is done, then its result.</summary>
		static ConnectionTesterStatus RunTest(bool force, bool nat)
		{
			if (force || test == null || testIsNat != nat)
			{
				testIsNat = nat;
				int port = peerType == PeerType.Server ? listenPort : 0;
				test = Task.Run(() => Test(nat, port));
				return ConnectionTesterStatus.Undetermined;
			}
			return test.IsCompleted ? test.Result : ConnectionTesterStatus.Undetermined;
		}

		/// <summary>With no public address this machine is behind a NAT: without a facilitator to tell its kind, it
		/// counts as the limited, port-restricted kind. With one, the server's port is tried on that address.</summary>
		static ConnectionTesterStatus Test(bool nat, int port)
		{
			try
			{
				IPAddress pub = PublicAddress();
				if (pub == null) return ConnectionTesterStatus.LimitedNATPunchthroughPortRestricted;
				if (nat) return ConnectionTesterStatus.NATpunchthroughFullCone;
				if (port == 0) return ConnectionTesterStatus.PublicIPNoServerStarted;
				using (TcpClient probe = new TcpClient())
				{
					try
					{
						if (probe.ConnectAsync(pub, port).Wait(2000)) return ConnectionTesterStatus.PublicIPIsConnectable;
					}
					catch (Exception) { }
				}
				return ConnectionTesterStatus.PublicIPPortBlocked;
			}
			catch (Exception)
			{
				return ConnectionTesterStatus.Error;
			}
		}
	}

	/// <summary>An ICMP echo in the background; where ICMP is not allowed, the time to open (or be refused) a TCP
	/// connection to the game's port on that address. A host that never answers leaves isDone false.</summary>
	public class Ping
	{
		volatile bool done;
		volatile int ms = -1;

		public Ping(string address)
		{
			Task.Run(() => Measure(address));
		}

		public bool isDone { get { return done; } }
		public int time { get { return ms; } }

		void Measure(string address)
		{
			try
			{
				using (System.Net.NetworkInformation.Ping icmp = new System.Net.NetworkInformation.Ping())
				{
					PingReply reply = icmp.Send(address, 2000);
					if (reply.Status == IPStatus.Success)
					{
						ms = (int)reply.RoundtripTime;
						done = true;
						return;
					}
				}
			}
			catch (Exception) { }
			Stopwatch watch = Stopwatch.StartNew();
			using (TcpClient tcp = new TcpClient())
			{
				try
				{
					if (!tcp.ConnectAsync(address, Network.Here(Network.GamePort)).Wait(2000)) return;
				}
				catch (AggregateException e) when (e.InnerException is SocketException && ((SocketException)e.InnerException).SocketErrorCode == SocketError.ConnectionRefused) { }
				catch (Exception) { return; }
				ms = (int)watch.ElapsedMilliseconds;
				done = true;
			}
		}
	}
}

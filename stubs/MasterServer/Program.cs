// Stand-in for the Unity master server, the lobby that lists the hosted games. It listens on 127.0.0.1 at the port
// given as the first argument (23466 by default), keeps the game each connection registered (dropping it when the
// connection closes), and answers the list of games of a type. One line is printed per registration, unregistration
// and list request (a connection's list requests only when their answer changes: the game asks several times a second).
// Wire: stubs/UnityEngine/Wire.cs, compiled in here and shared with the game's side. A frame is a 4-byte
// little-endian length, then the payload: one type byte and the fields written by BinaryWriter (little-endian
// numbers, strings with a 7-bit length prefix, UTF-8).
//   20 register(string type, string name, int port, int players, int limit, bool update)
//   21 register result(int MasterServerEvent: 0 no name, 1 no type, 3 succeeded), not sent for an update
//   22 unregister()
//   23 request list(string type)
//   24 host list(string type, int count, count x (string name, string ip, int port, int players, int limit))
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

static class Program
{
	const byte Register = Wire.MsRegister, RegisterResult = Wire.MsRegisterResult, Unregister = Wire.MsUnregister,
		RequestList = Wire.MsRequestList, HostList = Wire.MsHostList;
	const int RegistrationFailedGameName = 0, RegistrationFailedGameType = 1, RegistrationSucceeded = 3;

	class Game
	{
		public string type, name, ip;
		public int port, players, limit;
	}

	static readonly Dictionary<TcpClient, Game> games = new Dictionary<TcpClient, Game>();

	static int Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : 23466;
		TcpListener listener = new TcpListener(IPAddress.Loopback, port);
		try { listener.Start(); }
		catch (SocketException e)
		{
			Console.Error.WriteLine("master server: cannot listen on 127.0.0.1:" + port + ": " + e.Message);
			return 1;
		}
		Console.WriteLine("master server listening on 127.0.0.1:" + port);
		while (true)
		{
			TcpClient client = listener.AcceptTcpClient();
			new Thread(() => Serve(client)) { IsBackground = true }.Start();
		}
	}

	static void Serve(TcpClient client)
	{
		string from = client.Client.RemoteEndPoint.ToString();
		string lastList = null;
		try
		{
			client.NoDelay = true;
			NetworkStream stream = client.GetStream();
			while (true)
			{
				byte[] payload = Wire.Read(stream, 1 << 20);
				if (payload == null) break;
				BinaryReader r = Wire.Reader(payload);
				byte type = payload[0];
				if (type == Register)
				{
					Game g = new Game { type = r.ReadString(), name = r.ReadString(), port = r.ReadInt32(), players = r.ReadInt32(), limit = r.ReadInt32() };
					bool update = r.ReadBoolean();
					g.ip = ((IPEndPoint)client.Client.RemoteEndPoint).Address.MapToIPv4().ToString();
					int result = g.name == "" ? RegistrationFailedGameName : g.type == "" ? RegistrationFailedGameType : RegistrationSucceeded;
					if (result == RegistrationSucceeded)
					{
						lock (games) games[client] = g;
						Console.WriteLine((update ? "update " : "register ") + Describe(g));
					}
					else
					{
						Console.WriteLine("refused registration from " + from + " (" + (result == RegistrationFailedGameName ? "no game name" : "no game type") + ")");
						Drop(client, "unregister ");
					}
					if (!update || result != RegistrationSucceeded) Send(stream, RegisterResult, w => w.Write(result));
				}
				else if (type == Unregister)
				{
					Drop(client, "unregister ");
				}
				else if (type == RequestList)
				{
					string gameType = r.ReadString();
					List<Game> list;
					lock (games) list = games.Values.Where(g => g.type == gameType).ToList();
					string answer = "list " + gameType + " for " + from + ": " + list.Count + " game(s)" + string.Concat(list.Select(g => ", '" + g.name + "' " + g.players + "/" + g.limit));
					if (answer != lastList) Console.WriteLine(answer);
					lastList = answer;
					Send(stream, HostList, w =>
					{
						w.Write(gameType);
						w.Write(list.Count);
						foreach (Game g in list) { w.Write(g.name); w.Write(g.ip); w.Write(g.port); w.Write(g.players); w.Write(g.limit); }
					});
				}
			}
		}
		catch (Exception) { }
		Drop(client, "unregister (connection closed) ");
		client.Close();
	}

	static void Drop(TcpClient client, string what)
	{
		Game g;
		lock (games)
		{
			if (!games.TryGetValue(client, out g)) return;
			games.Remove(client);
		}
		Console.WriteLine(what + Describe(g));
	}

	static string Describe(Game g)
	{
		return g.type + " '" + g.name + "' at " + g.ip + ":" + g.port + ", players " + g.players + "/" + g.limit;
	}

	static void Send(NetworkStream stream, byte type, Action<BinaryWriter> body)
	{
		byte[] frame = Wire.Frame(type, body);
		stream.Write(frame, 0, frame.Length);
	}
}

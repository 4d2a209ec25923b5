/*
 * Streams the position and velocity of an ordered set of players in each network serialization.
 * The server instance is built from Player objects and writes; the client instance is built from
 * ids and reads. The stream holds no ids: each slot is an int position and a short speed in array
 * order, so both sides must agree on count and order. Packets older than
 * Parameters.TOO_OLD_PACKAGE are read but their values are thrown away.
 */
using UnityEngine;

public class MultiStreamer : MonoBehaviour
{
	/// <summary>
	/// Stays -1 until Initialize.
	/// </summary>
	public int size = -1;
	private Player[] players;
	private bool isServer;
	
	/// <summary>
	/// Speed range for 8-bit quantization, a step of 31/256 ≈ 0.12 per unit.
	/// </summary>
	private static float MIN_SPEED = -16;
	private static float MAX_SPEED = 15;
	
	/// <summary>
	/// Time.time of the latest fresh packet, starting at Awake.
	/// </summary>
	public float lastValidPacketTime;
	
	public void Awake()
	{
		DontDestroyOnLoad(this);
		lastValidPacketTime = Time.time;
	}
	
	public void Initialize(Player[] players, bool isServer)
	{
		name = "MultiStreamer" + players.Length;
		this.players = players;
		size = players.Length;
		this.isServer = isServer;
	}
	
	public void Initialize(int[] playerIds, bool isServer, ActualGame game)
	{
		name = "MultiStreamer" + playerIds.Length;
		players = new Player[playerIds.Length];
		for (int i = 0 ; i < playerIds.Length ; ++i)
		{
			players[i] = game.GetPlayer(playerIds[i]);
		}
		
		size = players.Length;
		this.isServer = isServer;
	}
	
	private int encodePosition(Vector3 position, CellWorld world)
	{
		// Each axis becomes a 16-bit fraction of the world extent, clamped to 0..0xFFFF, with x in
		// the high half. For example, with cellX 32, x = 8 gives 8/32·65536 = 16384; y uses cellY
		// + 4 as its extent.
		int x = (int)(position.x / world.cellX * 65536f);
		x = Mathf.Max(0, Mathf.Min(0xFFFF, x));
		int y = (int)(position.y / (world.cellY + 4) * 65536f);
		y = Mathf.Max(0, Mathf.Min(0xFFFF, y));
		return (x << 16) | y;
	}

	private Vector3 decodePosition(int encodedPosition, CellWorld world)
	{
   		// Reverses encodePosition with a resolution of extent/65536.
   		return new Vector3(((encodedPosition & 0xFFFF0000) >> 16) / 65536f * world.cellX ,
                           ((encodedPosition & 0xFFFF) >> 0) / 65536f * (world.cellY + 4) ,
		                   0
		                  );
	}
	
	public int GetPlayerId(int index)
	{
		// Returns -1 past the end, which MsgRabbitStream treats as an empty slot.
		return (index < players.Length ? players[index].playerID : -1);
	}
	
	private short encodeSpeed(Vector2 speed)
	{
		// Out-of-range speeds are logged and clamped.
		if (speed.x < MIN_SPEED || speed.x > MAX_SPEED || 
		    speed.y < MIN_SPEED || speed.y > MAX_SPEED)
		{
			Debug.LogError("Speed out of bounds : " + speed);
			if (speed.x < MIN_SPEED) speed.x = MIN_SPEED;
			if (speed.x >= MAX_SPEED) speed.x = MAX_SPEED;
			if (speed.y < MIN_SPEED) speed.y = MIN_SPEED;
			if (speed.y >= MAX_SPEED) speed.y = MAX_SPEED;
		}
		// Maps [-16, 15] onto 0..255. For example, a speed of 0 gives 16·256/31 = 132.1, which
		// truncates to 132. The top value 15 gives 256, which is clamped to 255.
		int vx = (int)((speed.x - MIN_SPEED) * 256 / (MAX_SPEED - MIN_SPEED));
		vx = Mathf.Max(0, Mathf.Min(0xFF, vx));
		int vy = (int)((speed.y - MIN_SPEED) * 256 / (MAX_SPEED - MIN_SPEED));
		vy = Mathf.Max(0, Mathf.Min(0xFF, vy));
		return (short)((vx << 8) | vy);
	}
	
	private Vector3 decodeSpeed(short encodedSpeed)
	{
		// The mask drops the sign extension from the short. For example, 132 decodes to 132/256·31
		// − 16 ≈ −0.02.
		return new Vector3(((encodedSpeed & 0xFF00) >> 8) / 256f * (MAX_SPEED - MIN_SPEED) + MIN_SPEED,
		                   (encodedSpeed & 0xFF) / 256f * (MAX_SPEED - MIN_SPEED) + MIN_SPEED,
		                   0);
	}
	
	/// <summary>
	/// Writes one slot per array entry, in order.
	/// </summary>
	public void SerializeRabbits(BitStream stream)
	{
		int i = 0;
		foreach (Player player in players)
		{
			if (player != null)
			{
				Vector3 position = player.GetPos();
				Vector2 speed = player.rabbit ? player.rabbit.speed : new Vector2(0, 0);
				int encodedPosition = encodePosition(position, player.world);
				short encodedSpeed = encodeSpeed(speed);
				
				
				stream.Serialize(ref encodedPosition);
				stream.Serialize(ref encodedSpeed);
			}
			else
			{
				Debug.LogError("Player " + i + " is null");
				// The client reads a position and a speed for every slot.
				int encodedPosition = 0;
				short encodedSpeed = 0;
				stream.Serialize(ref encodedPosition);
				stream.Serialize(ref encodedSpeed);
			}
			++i;
		}
	}

	/// <summary>
	/// Every slot is read even when the packet is skipped or the player is null, so the stream
	/// stays aligned.
	/// </summary>
	public void UnserializeRabbits(BitStream stream, NetworkMessageInfo info)
	{
		if (players == null) return;
		
		bool skipPacket = false;
		// Age is this machine's Network.time minus the sender's timestamp.
		if (Network.time - info.timestamp > Parameters.TOO_OLD_PACKAGE)
		{
			skipPacket = true;
		}
		else
		{
			lastValidPacketTime = Time.time;
		}
		
		foreach (Player player in players)
		{
			int encodedPosition = 0;
			short encodedSpeed = 0;
			
			stream.Serialize(ref encodedPosition);
			stream.Serialize(ref encodedSpeed);
			
			if (player != null && !skipPacket)
			{
				player.ReceiveDataFromServer(decodePosition(encodedPosition, player.world), decodeSpeed(encodedSpeed), (float) info.timestamp);
			}
		}
	}

	public void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
	{
		// Only the server writes and only a client reads; isServer is fixed by Initialize.
		if (stream.isWriting)
		{
			if (isServer)
			{
				SerializeRabbits(stream);
			}
		}
		else
		{
			if (!isServer)
			{
				UnserializeRabbits(stream, info);
			}
		}
	}
}

/*
 * Streams one player's state through a network view. The server writes the rabbit's position and
 * speed packed into an int and a short, and a client writes its input packed into a short. The
 * reader decodes the values and passes them, with the message timestamp, to
 * Player.ReceiveDataFromServer or to the InputNetwork's ReceiveDataFromClient. An Initialize
 * overload must run first to set the player, the input and the role.
 */
using UnityEngine;

public class Streamer : MonoBehaviour
{
	Player player;
	InputAbstraction input;
	bool isServer;
	
	const float MIN_SPEED = -16;
	const float MAX_SPEED = 15;
	
	public void Awake()
	{
		DontDestroyOnLoad(this);
	}
	
	/// <summary>
	/// The second name assignment replaces the first. Input stays null, so the input methods must
	/// not run on this instance.
	/// </summary>
	public void Initialize(Player player, bool isServer)
	{
		name = "PlayerStreamer" + player.playerID;
		this.player = player;
		this.input = null;
		this.isServer = isServer;
		name = "Streamer " + player.playerID + " (" + (player.local ? "local" : "away") + ")";
	}
	
	public void Initialize(Player player, InputAbstraction input, bool isServer)
	{
		name = "PlayerInputStreamer" + player.playerID;
		this.player = player;
		this.input = input;
		this.isServer = isServer;
		name = "Streamer player " + player.playerID + " (" + (player.local ? "local" : "away") + ")";
	}
	
	/// <summary>
	/// Packs x into the high 16 bits and y into the low 16 bits, as fractions of cellX and of cellY
	/// + 4, clamped to 0..65535. Example: x 5 with cellX 20 gives 5 / 20 * 65536 = 16384.
	/// </summary>
	int encodePosition(Vector3 position, CellWorld world)
	{
		int x = (int)(position.x / world.cellX * 65536);
		x = Mathf.Max(0, Mathf.Min(65535, x));
		
		int y = (int)(position.y / (world.cellY + 4) * 65536);
		y = Mathf.Max(0, Mathf.Min(65535, y));
		
		return (x<<16) | y;
	}
	
	Vector3 decodePosition(int encodedPosition, CellWorld world)
	{
		return new Vector3(((encodedPosition & 0xffff0000)>>16)/65536f * world.cellX, (encodedPosition & 0xffff)/65536f * (world.cellY + 4), 0);
	}
	
	/// <summary>
	/// Logs and clamps out-of-range components, then maps [-16, 15] onto 0..255 per axis, with x in
	/// the high byte. Example: speed 0 gives (0 + 16) * 256 / 31 = 132.
	/// </summary>
	short encodeSpeed(Vector2 speed)
	{
		if (speed.x < MIN_SPEED || speed.x > MAX_SPEED || speed.y < MIN_SPEED || speed.y > MAX_SPEED)
		{
			Debug.LogError("Speed out of bounds : "+speed);
			if (speed.x < MIN_SPEED)
				speed.x = MIN_SPEED;
			if (speed.x >= MAX_SPEED)
				speed.x = MAX_SPEED;
			if (speed.y < MIN_SPEED)
				speed.y = MIN_SPEED;
			if (speed.y >= MAX_SPEED)
				speed.y = MAX_SPEED;
		}
		
		int x = (int)((speed.x - MIN_SPEED) * 256/(MAX_SPEED-MIN_SPEED));
		x = Mathf.Max(0, Mathf.Min(255, x));
		
		int y = (int)((speed.y - MIN_SPEED) * 256/(MAX_SPEED-MIN_SPEED));
		y = Mathf.Max(0, Mathf.Min(255, y));
		
		return (short)((x<<8) | y);
	}
	
	/// <summary>
	/// Byte b becomes b / 256 * 31 - 16, so 132 decodes to about -0.016 rather than exactly 0; each
	/// step is about 0.12.
	/// </summary>
	Vector3 decodeSpeed(short encodedSpeed)
	{
		return new Vector3(((encodedSpeed & 0xff00)>>8)/256f * (MAX_SPEED-MIN_SPEED) + MIN_SPEED, (encodedSpeed & 0xff)/256f * (MAX_SPEED-MIN_SPEED) + MIN_SPEED, 0);
	}
	
	public void SerializeRabbit(BitStream stream)
	{
		Vector3 position = player.GetPos();
		// A player without a rabbit sends zero speed.
		Vector2 speed = player.rabbit != null ? player.rabbit.speed : new Vector2(0,0);
		
		int encodedPosition = encodePosition(position, player.world);
		short encodedSpeed = encodeSpeed(speed);
		
		stream.Serialize(ref encodedPosition);
		stream.Serialize(ref encodedSpeed);
	}
	public void UnserializeRabbit(BitStream stream, NetworkMessageInfo info)
	{
		int encodedPosition = 0;
		short encodedSpeed = 0;
		stream.Serialize(ref encodedPosition);
		stream.Serialize(ref encodedSpeed);
		
		// Both values are read even when player is null, which keeps the stream aligned.
		if (player != null)
			player.ReceiveDataFromServer(decodePosition(encodedPosition, player.world), decodeSpeed(encodedSpeed), (float)info.timestamp);
	}
	
	public void SerializeInput(BitStream stream)
	{
		float lateralControl = input.GetLateralControl();
		
		// Bit 0 holds jump, bit 1 is set for zero or positive lateral control, and the higher bits
		// hold the magnitude in hundredths. Example: jump with -0.5 gives 1 | 0 | (50 << 2) = 201.
		short encodedControl = (short)((input.GetJump() ? 1 : 0) |
									   (lateralControl >= 0 ? 2 : 0) |
		                               ((int)(Mathf.Abs(lateralControl)*100)<<2));

		stream.Serialize(ref encodedControl);
	}
	public void UnserializeInput(BitStream stream, NetworkMessageInfo info)
	{
		short encodedControl = 0;
		stream.Serialize(ref encodedControl);
		
		bool jump = (encodedControl & 1) == 1;
		// Decoding 201 gives jump true and 50 / 100 * -1 = -0.5.
		float lateralControl = (encodedControl>>2)/100f*((encodedControl & 2) == 2 ? 1 : -1);
		
		((InputNetwork)input).ReceiveDataFromClient(jump, lateralControl, (float)info.timestamp);
	}
	
    /// <summary>
    /// The roles mirror each other: the server writes rabbit data and reads input, and the client
    /// does the opposite, so both ends must agree on isServer.
    /// </summary>
    public void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info) 
    {
		if (stream.isWriting)
		{
			if (isServer)
				SerializeRabbit(stream);
			else
				SerializeInput(stream);
		}
		else
		{
			if (isServer)
				UnserializeInput(stream, info);
			else
				UnserializeRabbit(stream, info);
		}
    }
}

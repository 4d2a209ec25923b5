// The wire framing of the legacy-networking stand-in (Network.cs) and of the master-server stand-in: a frame is a
// 4-byte little-endian length, then the payload: one type byte and the fields written by BinaryWriter.
using System;
using System.IO;

namespace UnityEngine
{
	/// <summary>Framing shared by the game's peers and the master server (stubs/MasterServer compiles this file in).</summary>
	internal static class Wire
	{
		// game peers
		internal const byte Welcome = 1, Refuse = 2, Bye = 3, Ping = 4, Pong = 5, Instantiate = 6, Destroy = 7, Rpc = 8, State = 9;
		// master server
		internal const byte MsRegister = 20, MsRegisterResult = 21, MsUnregister = 22, MsRequestList = 23, MsHostList = 24;

		internal static byte[] Frame(byte type, Action<BinaryWriter> body)
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter w = new BinaryWriter(ms);
			w.Write(0);
			w.Write(type);
			if (body != null) body(w);
			w.Flush();
			byte[] frame = ms.ToArray();
			BitConverter.GetBytes(frame.Length - 4).CopyTo(frame, 0);
			return frame;
		}
		/// <summary>The frame that carries a payload as it was received (to relay it).</summary>
		internal static byte[] Frame(byte[] payload)
		{
			byte[] frame = new byte[payload.Length + 4];
			BitConverter.GetBytes(payload.Length).CopyTo(frame, 0);
			payload.CopyTo(frame, 4);
			return frame;
		}
		/// <summary>Reads one frame's payload; null when the other side closed the connection.</summary>
		internal static byte[] Read(Stream s, int maxLength = 1 << 24)
		{
			byte[] head = ReadExactly(s, 4);
			if (head == null) return null;
			int length = BitConverter.ToInt32(head, 0);
			if (length < 1 || length > maxLength) throw new IOException("bad frame length " + length);
			byte[] payload = ReadExactly(s, length);
			if (payload == null) throw new IOException("connection closed inside a frame");
			return payload;
		}
		static byte[] ReadExactly(Stream s, int n)
		{
			byte[] b = new byte[n];
			int got = 0;
			while (got < n)
			{
				int r = s.Read(b, got, n - got);
				if (r == 0)
				{
					if (got == 0) return null;
					throw new IOException("connection closed inside a frame");
				}
				got += r;
			}
			return b;
		}
		internal static BinaryReader Reader(byte[] payload)
		{
			BinaryReader r = new BinaryReader(new MemoryStream(payload));
			r.ReadByte();
			return r;
		}
	}
}

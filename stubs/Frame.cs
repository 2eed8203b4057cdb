// Part of the stand-ins: the frames that the rcpplus client stand-in and the unit stand-in
// exchange, each a header and a payload. The layout is the stand-ins' own, not the real protocol's.
namespace rcpplus {
using System;
using System.IO;

internal class Frame
{
	// Header actions, numbered as the wrapper's Action enum.
	public const byte Request = 0, Reply = 1, Message = 2, Error = 3;

	// Commands of the stand-ins' own: a live check and a firmware image.
	public const uint LiveCheck = 0, FirmwareUpload = 0xff00;

	// Commands with the numbers of the wrapper's OpCode enum.
	public const uint ConnectTo = 0xffcc0c31, DisconnectFrom = 0xff0d0c31,
		GetActiveConnectionList = 0xffc10c30, GetTimezone = 0x024e0430,
		SetHdReplaySeekTime = 0x09050c31, SetHdReplaySeekIframe = 0x09070431,
		SetHdReplayStart = 0x09020431;

	public RcpHeader header;
	public byte[] payload;

	public Frame(uint opCode, byte action, byte[] payload)
	{
		header.opCode = opCode;
		header.action = action;
		this.payload = payload;
	}

	/// <summary>
	/// Reads the next frame; an IOException when the connection ends.
	/// </summary>
	public static Frame read(BinaryReader r)
	{
		Frame f = new Frame(r.ReadUInt32(), r.ReadByte(), null);
		f.header.transactionId = r.ReadInt32();
		f.header.clientId = r.ReadUInt16();
		f.header.num = r.ReadUInt16();
		f.header.sessionId = r.ReadUInt32();
		f.header.status = r.ReadInt32();
		int length = r.ReadInt32();
		f.payload = r.ReadBytes(length);
		if (f.payload.Length != length) {
			throw new EndOfStreamException();
		}
		return f;
	}

	public void write(Stream s)
	{
		MemoryStream m = new MemoryStream();
		BinaryWriter w = new BinaryWriter(m);
		w.Write(header.opCode);
		w.Write(header.action);
		w.Write(header.transactionId);
		w.Write(header.clientId);
		w.Write(header.num);
		w.Write(header.sessionId);
		w.Write(header.status);
		w.Write(payload.Length);
		w.Write(payload);
		s.Write(m.GetBuffer(), 0, (int) m.Length);
	}

	public static byte[] bigEndian(uint v)
	{
		return new byte[] { (byte) (v >> 24), (byte) (v >> 16), (byte) (v >> 8), (byte) v };
	}

	public static uint bigEndian(byte[] b)
	{
		return (uint) (b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
	}

	/// <summary>
	/// Splits "host[:port]".
	/// </summary>
	public static String host(String address, int defaultPort, out int port)
	{
		int colon = address.LastIndexOf(':');
		port = colon < 0 ? defaultPort : int.Parse(address.Substring(colon + 1));
		return colon < 0 ? address : address.Substring(0, colon);
	}
}
}

// Stand-in for the native rcpplus library's payload streams, which can't be had here: unsafe
// structs in unmanaged memory with the members that the wrapper calls.
namespace rcpplus {
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;

/// <summary>
/// A growing byte buffer that a request payload is written into; numbers go big-endian.
/// </summary>
public unsafe struct RcpOutputStream
{
	public byte *data;
	public int length;
	private int capacity;

	public static RcpOutputStream *create()
	{
		RcpOutputStream *s = (RcpOutputStream *) Marshal.AllocHGlobal(sizeof(RcpOutputStream));
		s->init();
		return s;
	}

	internal void init()
	{
		capacity = 64;
		length = 0;
		data = (byte *) Marshal.AllocHGlobal(capacity);
	}

	/// <summary>
	/// Appends n bytes and returns their address, valid until the next append.
	/// </summary>
	public void *prepareBuffer(int n)
	{
		if (length + n > capacity) {
			capacity = Math.Max(2 * capacity, length + n);
			data = (byte *) Marshal.ReAllocHGlobal((IntPtr) data, (IntPtr) capacity);
		}
		byte *p = data + length;
		length += n;
		return p;
	}

	public void writeOctet(byte v)
	{
		writeBigEndian(v, 1);
	}

	public void writeUShort(ushort v)
	{
		writeBigEndian(v, 2);
	}

	public void writeULong(uint v)
	{
		writeBigEndian(v, 4);
	}

	public void writeInt(int v)
	{
		writeBigEndian((uint) v, 4);
	}

	private void writeBigEndian(uint v, int n)
	{
		byte *p = (byte *) prepareBuffer(n);
		for (int i = n - 1; i >= 0; i--, v >>= 8) {
			p[i] = (byte) v;
		}
	}

	public void writeString(sbyte *s, int n)
	{
		Buffer.MemoryCopy(s, prepareBuffer(n), n, n);
	}

	/// <summary>
	/// Writes the UTF-16 code units up to and including the terminator.
	/// </summary>
	public void writeWString(char *s)
	{
		do {
			writeUShort(*s);
		} while (*s++ != 0);
	}

	/// <summary>
	/// Writes a dotted IPv4 address as four octets in network order.
	/// </summary>
	public void writeHostId(sbyte *s)
	{
		byte[] address = IPAddress.Parse(new String(s)).GetAddressBytes();
		Marshal.Copy(address, 0, (IntPtr) prepareBuffer(4), 4);
	}

	internal byte[] toArray()
	{
		byte[] bytes = new byte[length];
		Marshal.Copy((IntPtr) data, bytes, 0, length);
		return bytes;
	}

	/// <summary>
	/// For a stream built in place by the stand-ins: returns its bytes and frees its buffer.
	/// </summary>
	internal byte[] release()
	{
		byte[] bytes = toArray();
		Marshal.FreeHGlobal((IntPtr) data);
		data = null;
		return bytes;
	}
}

/// <summary>
/// A byte buffer with a read position, which a reply payload is read from.
/// </summary>
public unsafe struct RcpInputStream
{
	public RcpOutputStream buffer;
	public int position;

	public static RcpInputStream *create()
	{
		RcpInputStream *s = (RcpInputStream *) Marshal.AllocHGlobal(sizeof(RcpInputStream));
		s->buffer.init();
		s->position = 0;
		return s;
	}

	internal static RcpInputStream *create(byte[] bytes)
	{
		RcpInputStream *s = create();
		s->fill(bytes);
		return s;
	}

	internal static void destroy(RcpInputStream *s)
	{
		Marshal.FreeHGlobal((IntPtr) s->buffer.data);
		Marshal.FreeHGlobal((IntPtr) s);
	}

	internal void fill(byte[] bytes)
	{
		Marshal.Copy(bytes, 0, (IntPtr) prepareBuffer(bytes.Length), bytes.Length);
	}

	/// <summary>
	/// Appends n bytes for the caller to fill and returns their address.
	/// </summary>
	public void *prepareBuffer(int n)
	{
		return buffer.prepareBuffer(n);
	}

	public int available()
	{
		return buffer.length - position;
	}

	/// <summary>
	/// Returns the address at the read position and moves the position on by n.
	/// </summary>
	public void *read(int n)
	{
		byte *p = buffer.data + position;
		position += n;
		return p;
	}

	public void checkReadBoundary()
	{
		if (position > buffer.length) {
			throw new EndOfStreamException("read past the end of the stream");
		}
	}

	public byte readOctet()
	{
		return (byte) readBigEndian(1);
	}

	public uint readULong()
	{
		return readBigEndian(4);
	}

	private uint readBigEndian(int n)
	{
		byte *p = (byte *) read(n);
		checkReadBoundary();
		uint v = 0;
		for (int i = 0; i < n; i++) {
			v = (v << 8) | p[i];
		}
		return v;
	}
}
}

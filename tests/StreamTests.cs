/*
 * Tests for the RcpPlus stream wrappers. Output streams are checked by copying the native buffer
 * out through a pointer and comparing it with hand-built byte arrays; input streams are checked by
 * reading a joined buffer piece by piece. The expected bytes show big-endian integers and
 * zero-terminated strings. One test decodes an auto-detect reply struct field by field, and the
 * last checks the 0 or -1 results of the logging settings before calling terminate.
 */
namespace Tests {
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Britetec.RcpPlus;
using Xunit;

public class StreamTests
{
	/// <summary>
	/// Reads the native buffer's length and data pointer and copies exactly that many bytes, so
	/// each assertion covers the whole written payload.
	/// </summary>
	private static unsafe byte[] bytesOf(RcpOutputStream s)
	{
		rcpplus.RcpOutputStream *native = (rcpplus.RcpOutputStream *) s.getNative();
		byte[] bytes = new byte[native->length];
		Marshal.Copy((IntPtr) native->data, bytes, 0, native->length);
		return bytes;
	}

	/// <summary>
	/// Concatenates the parts in order into one array.
	/// </summary>
	private static byte[] join(params byte[][] parts)
	{
		MemoryStream m = new MemoryStream();
		foreach (byte[] part in parts) {
			m.Write(part, 0, part.Length);
		}
		return m.ToArray();
	}

	[Fact]
	public void buildRequestPayload()
	{
		RcpOutputStream s = new RcpOutputStream();
		s.writeFlag(true);
		s.writeOctet(0x12);
		s.writeUShort(0x3456);
		s.writeULong(0x789abcde);
		s.writeInt(-2);
		// Offset 1 with count 2 takes only 8 and 7; the char overload likewise takes "yz", which
		// is expected as Encoding.Unicode bytes.
		s.write(new byte[] { 9, 8, 7 }, 1, 2);
		s.write("xyz".ToCharArray(), 1, 2);
		s.writeString("abc");
		s.writeWString("hi");
		s.writeHostId("10.1.2.3");
		Assert.Equal(join(new byte[] { 1, 0x12, 0x34, 0x56, 0x78, 0x9a, 0xbc, 0xde, 0xff, 0xff, 0xff, 0xfe, 8, 7 },
				Encoding.Unicode.GetBytes("yz"),
				new byte[] { (byte) 'a', (byte) 'b', (byte) 'c', 0, 0, (byte) 'h', 0, (byte) 'i', 0, 0, 10, 1, 2, 3 }),
			bytesOf(s));

		Assert.Equal(new byte[] { 0 }, bytesOf(new RcpFlag(false)));
		Assert.Equal(new byte[] { 5 }, bytesOf(new RcpOctet(5)));
		Assert.Equal(new byte[] { 1, 2 }, bytesOf(new RcpUShort(0x0102)));
		Assert.Equal(new byte[] { 1, 2, 3, 4 }, bytesOf(new RcpULong(0x01020304)));
		Assert.Equal(new byte[] { 0xff, 0xff, 0xff, 0xff }, bytesOf(new RcpInt(-1)));
		Assert.Equal(new byte[] { (byte) 'a', (byte) 'b', (byte) 'c', 0 }, bytesOf(new RcpString("abc")));
		// An empty string still writes its terminator.
		Assert.Equal(new byte[] { 0 }, bytesOf(new RcpString("")));
		Assert.Equal(new byte[] { 0, 0xe9, 0, 0 }, bytesOf(new RcpWString("\u00e9")));
	}

	[Fact]
	public void readReply()
	{
		// 14 bytes in all; the octet and ULong consume 5, leaving 9.
		RcpInputStream s = new RcpInputStream(join(new byte[] { 0x7f, 1, 2, 3, 4, 5, 6 },
				Encoding.Unicode.GetBytes("okx"), new byte[] { 9 }));
		Assert.Equal(0x7f, s.readOctet());
		Assert.Equal(0x01020304u, s.readULong());
		Assert.Equal(9, s.available());

		byte[] bytes = new byte[4];
		// Fills indices 1 and 2 only; the rest of the array stays zero.
		Assert.Equal(2, s.read(bytes, 1, 2));
		Assert.Equal(new byte[] { 0, 5, 6, 0 }, bytes);

		char[] chars = new char[3];
		Assert.Equal(2, s.read(chars, 0, 2));
		Assert.Equal("ok", new String(chars, 0, 2));
		// three bytes remain: one whole char, then one byte
		Assert.Equal(1, s.read(chars, 0, 3));
		Assert.Equal('x', chars[0]);
		// Only one byte is left, so 1 comes back although 4 were asked; after that read returns 0
		// while readOctet throws.
		Assert.Equal(1, s.read(bytes, 0, 4));
		Assert.Equal(9, bytes[0]);
		Assert.Equal(0, s.available());
		Assert.Equal(0, s.read(bytes, 0, 4));
		Assert.Throws<EndOfStreamException>(() => s.readOctet());
	}

	[Fact]
	public void decodeAutoDetectReply()
	{
		AutoDetectResponseStruct r = new AutoDetectResponseStruct();
		r.Unmarshal(new RcpInputStream(new byte[] {
			0xde, 0xad, 0xbe, 0xef, 0, 0, 0, 7,
			0x02, 0x11, 0x22, 0x33, 0x44, 0x55, 4, 9,
			10, 0, 0, 5, 255, 255, 255, 0, 10, 0, 0, 1,
			3, 2, 0xaa, 0xbb }));
		Assert.Equal(0xdeadbeefu, r.magic);
		Assert.Equal(7u, r.seq);
		Assert.Equal(new byte[] { 0x02, 0x11, 0x22, 0x33, 0x44, 0x55 }, new byte[] { r.hw1, r.hw2, r.hw3, r.hw4, r.hw5, r.hw6 });
		Assert.Equal(4, r.version);
		Assert.Equal(9, r.hardwareType);
		// Multi-byte fields decode big-endian, so 10,0,0,5 gives 0x0a000005.
		Assert.Equal(0x0a000005u, r.ip);
		Assert.Equal(0xffffff00u, r.subnet);
		Assert.Equal(0x0a000001u, r.gateway);
		Assert.Equal(new byte[] { 3, 2, 0xaa, 0xbb }, new byte[] { r.flavor, r.connections, r.reserved1, r.reserved2 });
	}

	[Fact]
	public void loggingSettings()
	{
		Assert.Equal(0, RcpSystem.setLoggingDirectory(Path.GetTempPath()));
		// A freshly generated, nonexistent directory is refused with -1.
		Assert.Equal(-1, RcpSystem.setLoggingDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())));
		Assert.Equal(0, RcpSystem.setLoggingRetentionTime(30));
		Assert.Equal(-1, RcpSystem.setLoggingRetentionTime(-1));
		Assert.Equal(0, RcpSystem.setLoggingFilter("rcp"));
		RcpSystem.terminate();
	}
}
}

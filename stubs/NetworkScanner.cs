// Stand-in for the native rcpplus library's network scanner, which can't be had here. It sends one
// discovery datagram to the host and port in RCPP_SCAN_TARGET (127.0.0.1:1757 when unset, never a
// broadcast) and keeps the auto-detect replies that come back.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

/// <summary>
/// In the global namespace, because the wrapper names it without one.
/// </summary>
public enum MulticastFlags
{
	MCFlagDiscovery = 1,
	MCFlagProgramPortChange = 2,
	MCFlagSubnetForce = 4
}

namespace rcpplus {

public static class NetworkScanner
{
	private const short KeepDetails = 0x0002;	// as the wrapper's ScanMode has it
	private const int ReplyWait = 300;		// ms to wait for a further reply

	private static readonly List<IntPtr> detailBuffers = new List<IntPtr>();

	public static int detailBufferCount
	{
		get { lock (detailBuffers) return detailBuffers.Count; }
	}

	/// <summary>
	/// Sends mode and flags; the last two numbers are not sent.
	/// </summary>
	public static void triggerScan(short mode, MulticastFlags flags, short param3, short param4)
	{
		int port;
		String host = Frame.host(Environment.GetEnvironmentVariable("RCPP_SCAN_TARGET") ?? "127.0.0.1:1757", 1757, out port);
		RcpOutputStream s = new RcpOutputStream();
		s.init();
		s.writeInt(mode);
		s.writeULong((uint) flags);
		byte[] datagram = s.release();
		using (UdpClient udp = new UdpClient(0)) {
			udp.Client.ReceiveTimeout = ReplyWait;
			udp.Send(datagram, datagram.Length, host, port);
			try {
				for (;;) {
					IPEndPoint from = null;
					byte[] reply = udp.Receive(ref from);
					if ((mode & KeepDetails) != 0) {
						keep(reply);
					}
				}
			} catch (SocketException) {
				// no further reply came in time
			}
		}
	}

	private static void keep(byte[] reply)
	{
		IntPtr buffer = Marshal.AllocHGlobal(reply.Length);
		Marshal.Copy(reply, 0, buffer, reply.Length);
		lock (detailBuffers) {
			detailBuffers.Add(buffer);
		}
	}

	public static void releaseDetailBuffers()
	{
		lock (detailBuffers) {
			foreach (IntPtr buffer in detailBuffers) {
				Marshal.FreeHGlobal(buffer);
			}
			detailBuffers.Clear();
		}
	}
}
}

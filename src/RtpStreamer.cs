namespace Britetec.RcpPlus {
using System;
using System.Runtime.InteropServices;
using Britetec.RcpPlus;

/// <summary>
/// Streaming client; pStreamer must be set before disconnectVideo is called.
/// </summary>
public class RtpStreamer : RcpClient
{
	private unsafe void *pStreamer;

	/// <summary>
	/// Connects to the unit at "host[:port]" and connects video; the ANSI copy of the address is
	/// freed after the call.
	/// </summary>
	public unsafe RtpStreamer(String address)
	{
		IntPtr param = Marshal.StringToHGlobalAnsi(address);
		pStreamer = rcpplus.RtpStreamer.create((sbyte *) param.ToPointer());

		Marshal.FreeHGlobal(param);

		setClient(pStreamer);
	}

	public unsafe void disconnectVideo()
	{
		((rcpplus.RtpStreamer *) pStreamer)->disconnectVideo();
	}

	public void releaseStreamer()
	{
		GC.SuppressFinalize(this);
	}
};
}

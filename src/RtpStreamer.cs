namespace Britetec.RcpPlus {
using System;
using Britetec.RcpPlus;

/// <summary>
/// Streaming client; pStreamer must be set before disconnectVideo is called.
/// </summary>
public class RtpStreamer : RcpClient
{
	private unsafe void *pStreamer;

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

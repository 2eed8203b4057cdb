/*
 * Static wrappers over the native network scanner: one starts a scan with fixed discovery,
 * port-change and subnet-force multicast flags, and the other releases the detail buffers.
 */
namespace Britetec.RcpPlus {
using Britetec.RcpPlus;

public class NetworkScanner
{
	public static unsafe void triggerScan(int mode)
	{
		// cast to short to properly handle negative numbers
		rcpplus.NetworkScanner.triggerScan((short) mode,
				MulticastFlags.MCFlagDiscovery |
				MulticastFlags.MCFlagProgramPortChange |
				MulticastFlags.MCFlagSubnetForce,
				255, 255);
	}

	public static void releaseDetailBuffers()
	{
		rcpplus.NetworkScanner.releaseDetailBuffers();
	}
};

}

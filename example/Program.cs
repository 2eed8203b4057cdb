// Shows the library in use against the unit stand-in, which it starts on a free loopback port.
using System;
using System.IO;
using System.Text;
using System.Threading;
using Britetec.RcpPlus;
using Stubs;

class Program
{
	/// <summary>
	/// Reads every remaining byte and formats them as dash-separated hex; when the last byte is 0,
	/// the text before it is added in quotes. For example, "hi\0" prints as 68-69-00 "hi", and an
	/// empty payload prints as nothing.
	/// </summary>
	static String text(RcpInputStream payload)
	{
		byte[] bytes = new byte[payload.available()];
		payload.read(bytes, 0, bytes.Length);
		String hex = BitConverter.ToString(bytes);
		// a string value ends with its terminator
		return bytes.Length > 0 && bytes[bytes.Length - 1] == 0
			? hex + " \"" + Encoding.ASCII.GetString(bytes, 0, bytes.Length - 1) + "\"" : hex;
	}

	/// <summary>
	/// Sends the opcode with no request payload and a one-second timeout, then reports the status
	/// it gets back with whatever payload came with it.
	/// </summary>
	static String reply(RcpClient client, OpCode opCode)
	{
		RcpInputStream response = new RcpInputStream();
		int status = client.sendRequest(1000, opCode, response);
		return opCode + ": status " + status + ", payload " + text(response);
	}

	static void Main()
	{
		using (UnitStandIn unit = new UnitStandIn(1)) {
			Console.WriteLine("unit stand-in at " + unit.address);
			Console.WriteLine("setLoggingDirectory: " + RcpSystem.setLoggingDirectory(Path.GetTempPath()));

			RtpStreamer streamer = new RtpStreamer(unit.address);
			Console.WriteLine("RtpStreamer connected as client " + streamer.getClientId());
			Console.WriteLine("SetMonitorName: status " + streamer.sendRequest(1000, OpCode.SetMonitorName, new RcpString("entrance")));
			Console.WriteLine(reply(streamer, OpCode.GetMonitorName));

			AutoResetEvent called = new AutoResetEvent(false);
			int id = streamer.subscribeMessageCallback(OpCode.SetMonitorName, (o, hdr, payload) => {
				Console.WriteLine("message " + hdr.opCode + " from client " + hdr.clientId + ": " + text(payload));
				called.Set();
			}, null);
			streamer.sendRequest(1000, OpCode.SetMonitorName, new RcpString("lobby"));
			// The wait result is ignored, so a message that never comes only delays the output by
			// two seconds.
			called.WaitOne(2000);

			// Each client with connected video appears as its id in two big-endian bytes: the
			// streamer, client 1, shows as 00-01, and after disconnectVideo the payload is empty.
			Console.WriteLine(reply(streamer, OpCode.GetActiveConnectionList));
			streamer.disconnectVideo();
			Console.WriteLine("after disconnectVideo, " + reply(streamer, OpCode.GetActiveConnectionList));

			RcpReplayClient replay = new RcpReplayClient(unit.address);
			replay.sendRequest(1000, OpCode.SetTimezone, new RcpInt(3600));
			replay.seek(1000);
			replay.play(1);
			Console.WriteLine(reply(replay, OpCode.GetHdReplaySeekTime));
			Console.WriteLine("local time offset: " + replay.getCurrentLocaltimeOffset());

			String firmware = Path.GetTempFileName();
			File.WriteAllBytes(firmware, new byte[] { 1, 2, 3, 4 });
			Console.WriteLine("startFirmwareUpload: " + streamer.startFirmwareUpload(firmware) + ", the unit holds " + unit.firmware.Length + " bytes");
			File.Delete(firmware);

			Environment.SetEnvironmentVariable("RCPP_SCAN_TARGET", "127.0.0.1:" + unit.scanPort);
			NetworkScanner.triggerScan((int) ScanMode.KeepDetails);
			// The unit records each datagram before it replies, and triggerScan returns only after
			// 300 ms without a reply, so this entry is present by now.
			Console.WriteLine("scan: the unit got [mode, flags] " + unit.discoveries[0]);
			NetworkScanner.releaseDetailBuffers();

			streamer.unsubscribeMessageCallback(id);
			streamer.disconnect();
			replay.disconnect();
			RcpSystem.terminate();
			Console.WriteLine("done");
		}
	}
}

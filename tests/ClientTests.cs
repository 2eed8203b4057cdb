namespace Tests {
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Britetec.RcpPlus;
using Stubs;
using Xunit;

/// <summary>
/// Each test talks to a unit stand-in of its own on a free loopback port.
/// </summary>
public class ClientTests : IDisposable
{
	/// <summary>
	/// Privilege level 3 is what the first frame grants every client, which talkToUnit checks.
	/// </summary>
	private readonly UnitStandIn unit = new UnitStandIn(3);

	public void Dispose()
	{
		unit.Dispose();
	}

	/// <summary>
	/// Asserts status 0 first, so a failed request stops the test instead of returning an empty
	/// payload.
	/// </summary>
	private static byte[] reply(RcpClient client, OpCode opCode)
	{
		RcpInputStream response = new RcpInputStream();
		Assert.Equal(0, client.sendRequest(1000, opCode, response));
		byte[] bytes = new byte[response.available()];
		response.read(bytes, 0, bytes.Length);
		return bytes;
	}

	private static uint replyULong(RcpClient client, OpCode opCode)
	{
		return new RcpInputStream(reply(client, opCode)).readULong();
	}

	[Fact]
	public void talkToUnit()
	{
		RtpStreamer streamer = new RtpStreamer(unit.address);
		streamer.setConnectTimeout(2000);
		RcpReplayClient client = new RcpReplayClient(unit.address);
		Assert.Equal(1, streamer.getClientId());
		Assert.Equal(2, client.getClientId());
		Assert.Equal(3, client.getPrivilegeLevel());
		Assert.NotEqual(streamer.getSessionId(), client.getSessionId());
		Assert.False(client.isEncrypted());
		Assert.Equal(0x7f000001u, client.getOwnAddress());

		Assert.Equal(0, streamer.sendRequest(1000, OpCode.SetMonitorName, new RcpString("gate"), new RcpInputStream()));
		// The Set payload is stored under the opcode's top 16 bits, and the Get with the same top
		// bits returns it, terminator included.
		Assert.Equal(Encoding.ASCII.GetBytes("gate\0"), reply(client, OpCode.GetMonitorName));
		Assert.Equal(0, client.sendRequest(1000, OpCode.SetRelaisName, new RcpString("door")));
		Assert.Equal(0, client.sendRequest(1000, OpCode.SetHdReplayStop));
		Assert.Equal(UnitStandIn.StatusNoValue, client.sendRequest(1000, OpCode.GetTimezone, new RcpInputStream()));

		uint session = client.getSessionId();
		client.setSessionId(session + 1);
		Assert.Equal(UnitStandIn.StatusInvalidSession, client.sendRequest(1000, OpCode.SetHdReplayStop));
		client.setSessionId(session);
		client.setNum(7);
		Assert.Equal(7, client.getNum());
		Assert.Equal(0, client.sendRequest(1000, OpCode.SetHdReplayStop));

		unit.answering = false;
		Assert.Equal(rcpplus.RcpClient.ErrorTimeout, client.sendRequest(100, OpCode.SetHdReplayStop));
		unit.answering = true;
		client.disconnect();
		Assert.Equal(rcpplus.RcpClient.ErrorNoConnection, client.sendRequest(100, OpCode.SetHdReplayStop));
	}

	[Fact]
	public void liveCheckClosesAConnectionThatTheUnitNoLongerAnswers()
	{
		RcpReplayClient client = new RcpReplayClient(unit.address);
		// At 50 ms, a tick after an idle interval sends a live check, and the next tick closes the
		// connection if nothing came back, so about 150 ms after the unit goes silent the
		// connection is closed, well inside the 400 ms sleep.
		client.setLiveCheckInterval(50);
		Thread.Sleep(400);
		Assert.Equal(0, client.sendRequest(1000, OpCode.SetHdReplayStop));
		unit.answering = false;
		Thread.Sleep(400);
		Assert.Equal(rcpplus.RcpClient.ErrorNoConnection, client.sendRequest(100, OpCode.SetHdReplayStop));
	}

	[Fact]
	public void unitMessages()
	{
		RcpReplayClient listener = new RcpReplayClient(unit.address);
		RtpStreamer writer = new RtpStreamer(unit.address);
		List<RcpHeader> headers = new List<RcpHeader>();
		List<String> payloads = new List<String>();
		List<Object> objects = new List<Object>();
		Object tag = new Object();
		AutoResetEvent called = new AutoResetEvent(false);
		// The callback runs on the listener's reader thread, so the lists are locked, and tag
		// comes back as the first argument.
		int id = listener.subscribeMessageCallback(OpCode.SetMonitorName, (o, hdr, payload) => {
			byte[] bytes = new byte[payload.available()];
			payload.read(bytes, 0, bytes.Length);
			lock (headers) {
				headers.Add(hdr);
				objects.Add(o);
				payloads.Add(Encoding.ASCII.GetString(bytes));
			}
			called.Set();
		}, tag);

		// The relay name is also broadcast, but under another opcode, so the subscription filters
		// it out and only "hall\0" is collected.
		Assert.Equal(0, writer.sendRequest(1000, OpCode.SetRelaisName, new RcpString("relay")));
		Assert.Equal(0, writer.sendRequest(1000, OpCode.SetMonitorName, new RcpString("hall")));
		Assert.True(called.WaitOne(2000));
		Assert.Equal(new[] { "hall\0" }, payloads);
		Assert.Same(tag, objects[0]);
		Assert.Equal(OpCode.SetMonitorName, headers[0].opCode);
		Assert.Equal((byte) Britetec.RcpPlus.Action.Message, headers[0].action);
		Assert.Equal(writer.getClientId(), headers[0].clientId);

		listener.unsubscribeMessageCallback(id);
		Assert.Equal(0, writer.sendRequest(1000, OpCode.SetMonitorName, new RcpString("yard")));
		// After unsubscribing, the "yard" message is dropped, so the 300 ms wait is expected to
		// time out.
		Assert.False(called.WaitOne(300));
		Assert.Single(payloads);
	}

	private class ReplayClientProbe : RcpReplayClient
	{
		public ReplayClientProbe(String address) : base(address)
		{
		}

		public unsafe int vcdLayer()
		{
			return ((rcpplus.RcpReplayClient *) pClient)->vcdLayer;
		}
	}

	[Fact]
	public void replay()
	{
		ReplayClientProbe client = new ReplayClientProbe(unit.address);
		Assert.Equal(0, client.getCurrentLocaltimeOffset());
		Assert.Equal(0, client.sendRequest(1000, OpCode.SetTimezone, new RcpInt(-3600)));
		Assert.Equal(-3600, client.getCurrentLocaltimeOffset());

		client.seek(1000);
		Assert.Equal(1000u, replyULong(client, OpCode.GetHdReplaySeekTime));
		// With the offset at -3600, 5000 seeks to 1400; 7000 later gives 3400, and a skip of 0
		// sends no I-frame request, so the stored 3 remains.
		client.seekUtc(5000, 3);
		Assert.Equal(1400u, replyULong(client, OpCode.GetHdReplaySeekTime));
		Assert.Equal(3u, replyULong(client, OpCode.GetHdReplaySeekIframe));
		client.seekUtc(7000, 0);
		Assert.Equal(3400u, replyULong(client, OpCode.GetHdReplaySeekTime));
		Assert.Equal(3u, replyULong(client, OpCode.GetHdReplaySeekIframe));
		client.play(-2);
		// -2 goes out as four big-endian bytes and comes back as 0xFFFFFFFE.
		Assert.Equal(unchecked((uint) -2), replyULong(client, OpCode.GetHdReplayStart));
		client.setVcdLayer(4);
		Assert.Equal(4, client.vcdLayer());
	}

	[Fact]
	public void video()
	{
		RtpStreamer streamer = new RtpStreamer(unit.address);
		// The id fits in the low byte, so the high byte is 0.
		Assert.Equal(new byte[] { 0, (byte) streamer.getClientId() }, reply(streamer, OpCode.GetActiveConnectionList));
		streamer.disconnectVideo();
		Assert.Empty(reply(streamer, OpCode.GetActiveConnectionList));
	}

	[Fact]
	public void firmwareUpload()
	{
		String path = Path.GetTempFileName();
		File.WriteAllBytes(path, new byte[] { 1, 2, 3, 250 });
		RtpStreamer client = new RtpStreamer(unit.address);
		Assert.Equal(0, client.startFirmwareUpload(path));
		Assert.Equal(new byte[] { 1, 2, 3, 250 }, unit.firmware);
		File.Delete(path);
		Assert.NotEqual(0, client.startFirmwareUpload(path));
	}

	[Fact]
	public void networkScan()
	{
		Environment.SetEnvironmentVariable("RCPP_SCAN_TARGET", "127.0.0.1:" + unit.scanPort);
		// Mode -1 has the KeepDetails bit set, so its one reply is kept; ReportDetails has no such
		// bit, so the count stays at 1. Both datagrams carry flags 7, all three MulticastFlags.
		NetworkScanner.triggerScan(-1);
		Assert.Equal(1, rcpplus.NetworkScanner.detailBufferCount);
		NetworkScanner.triggerScan((int) ScanMode.ReportDetails);
		Assert.Equal(1, rcpplus.NetworkScanner.detailBufferCount);
		Assert.Equal(new[] { new KeyValuePair<short, uint>(-1, 7), new KeyValuePair<short, uint>(1, 7) }, unit.discoveries);
		NetworkScanner.releaseDetailBuffers();
		Assert.Equal(0, rcpplus.NetworkScanner.detailBufferCount);
	}
}
}

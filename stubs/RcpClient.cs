// Stand-in for the native rcpplus library's clients, which can't be had here: unsafe structs in
// unmanaged memory with the members that the wrapper calls. A client keeps a handle to a managed
// Connection, which speaks the stand-in frames of Frame.cs over TCP to a unit.
namespace rcpplus {
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

public struct RcpHeader
{
	public uint opCode;
	public byte action;
	public int transactionId;
	public ushort clientId;
	public ushort num;
	public uint sessionId;
	public int status;
}

public unsafe delegate void MessageCallback(IntPtr key, RcpHeader *hdr, RcpInputStream *payload);

public unsafe struct RcpClient
{
	// Codes of the stand-in's own, for a client with no connection, a reply that did not come
	// in time, and a firmware file that cannot be read.
	public const int ErrorNoConnection = -1;
	public const int ErrorTimeout = -2;
	public const int ErrorFile = -3;

	private IntPtr connection;

	internal Connection conn
	{
		get { return (Connection) GCHandle.FromIntPtr(connection).Target; }
	}

	/// <summary>
	/// Connects to "host[:port]"; a client that cannot connect has no connection.
	/// </summary>
	internal void connect(sbyte *address)
	{
		connection = GCHandle.ToIntPtr(GCHandle.Alloc(new Connection(new String(address))));
	}

	/// <summary>
	/// A request that the stand-ins make themselves; the reply payload, or null.
	/// </summary>
	internal byte[] request(uint opCode, byte[] payload)
	{
		byte[] reply;
		return conn.request(Connection.RequestTimeout, opCode, payload, out reply) == 0 ? reply : null;
	}

	public int sendRequest(int timeout, uint opCode, RcpOutputStream *payload, RcpInputStream *response)
	{
		return sendRequest(timeout, opCode, payload->toArray(), response);
	}

	public int sendRequest(int timeout, uint opCode, RcpInputStream *response)
	{
		return sendRequest(timeout, opCode, new byte[0], response);
	}

	private int sendRequest(int timeout, uint opCode, byte[] payload, RcpInputStream *response)
	{
		byte[] reply;
		int ret = conn.request(timeout, opCode, payload, out reply);
		if (reply != null) {
			response->fill(reply);
		}
		return ret;
	}

	/// <summary>
	/// Copies at most replyLength bytes of the reply payload to reply; null and 0 want none.
	/// </summary>
	public int sendRequest(int timeout, uint opCode, RcpOutputStream *payload, void *reply, int replyLength)
	{
		byte[] bytes;
		int ret = conn.request(timeout, opCode, payload->toArray(), out bytes);
		if (bytes != null && reply != null) {
			Marshal.Copy(bytes, 0, (IntPtr) reply, Math.Min(bytes.Length, replyLength));
		}
		return ret;
	}

	public void subscribeMessage(uint opCode, IntPtr key, MessageCallback cb)
	{
		conn.subscribe((ushort) key, opCode, key, cb);
	}

	public void unsubscribeMessage(ushort num)
	{
		conn.unsubscribe(num);
	}

	public int startFirmwareUpload(sbyte *path)
	{
		byte[] image;
		try {
			image = File.ReadAllBytes(new String(path));
		} catch (IOException) {
			return ErrorFile;
		} catch (UnauthorizedAccessException) {
			return ErrorFile;
		}
		byte[] reply;
		return conn.request(Connection.RequestTimeout, Frame.FirmwareUpload, image, out reply);
	}

	public ushort getClientId()
	{
		return conn.clientId;
	}

	public int getPrivilegeLevel()
	{
		return conn.privilegeLevel;
	}

	public uint getSessionId()
	{
		return conn.sessionId;
	}

	public void setSessionId(uint value)
	{
		conn.sessionId = value;
	}

	public ushort getNum()
	{
		return conn.num;
	}

	public void setNum(ushort value)
	{
		conn.num = value;
	}

	public bool isEncrypted()
	{
		return false;
	}

	public void setLiveCheckInterval(int interval)
	{
		conn.setLiveCheckInterval(interval);
	}

	public void disconnect()
	{
		conn.disconnect();
	}

	public static void setConnectTimeout(int time)
	{
		Connection.connectTimeout = time;
	}

	public static uint getOwnAddress()
	{
		return Connection.ownAddress;
	}
}

public unsafe struct RcpReplayClient
{
	public RcpClient client;
	public int vcdLayer;

	public static RcpReplayClient *create(sbyte *address)
	{
		RcpReplayClient *p = (RcpReplayClient *) Marshal.AllocHGlobal(sizeof(RcpReplayClient));
		*p = new RcpReplayClient();
		p->client.connect(address);
		return p;
	}

	public void seek(uint time)
	{
		client.request(Frame.SetHdReplaySeekTime, Frame.bigEndian(time));
	}

	/// <summary>
	/// Seeks to the UTC time turned into the unit's local time, then skips skip I-frames.
	/// </summary>
	public void seekUtc(uint time, int skip)
	{
		seek((uint) (time + getCurrentLocaltimeOffset()));
		if (skip != 0) {
			client.request(Frame.SetHdReplaySeekIframe, Frame.bigEndian((uint) skip));
		}
	}

	public void play(int speed)
	{
		client.request(Frame.SetHdReplayStart, Frame.bigEndian((uint) speed));
	}

	/// <summary>
	/// Keeps the layer for the renderer, which is not rebuilt.
	/// </summary>
	public void setVcdLayer(int layer)
	{
		vcdLayer = layer;
	}

	/// <summary>
	/// The unit's time zone value; 0 when it holds none.
	/// </summary>
	public int getCurrentLocaltimeOffset()
	{
		byte[] reply = client.request(Frame.GetTimezone, new byte[0]);
		return reply != null && reply.Length >= 4 ? (int) Frame.bigEndian(reply) : 0;
	}
}

/// <summary>
/// Connects video when it is created; no media flows.
/// </summary>
public unsafe struct RtpStreamer
{
	public RcpClient client;

	public static RtpStreamer *create(sbyte *address)
	{
		RtpStreamer *p = (RtpStreamer *) Marshal.AllocHGlobal(sizeof(RtpStreamer));
		*p = new RtpStreamer();
		p->client.connect(address);
		p->client.request(Frame.ConnectTo, new byte[0]);
		return p;
	}

	public void disconnectVideo()
	{
		client.request(Frame.DisconnectFrom, new byte[0]);
	}
}

/// <summary>
/// One client's TCP connection to a unit, with the thread that reads what the unit sends.
/// </summary>
internal class Connection
{
	internal const int DefaultPort = 1756;
	internal const int RequestTimeout = 5000;

	internal static int connectTimeout = 5000;
	internal static uint ownAddress;

	internal ushort clientId;
	internal int privilegeLevel;
	internal uint sessionId;
	internal ushort num;

	private TcpClient tcp;
	private NetworkStream stream;
	private BinaryReader input;
	private Thread reader;
	private Timer liveCheckTimer;
	private bool heard, sent, liveCheckSent;
	private int transaction;
	private readonly Dictionary<int, Frame> replies = new Dictionary<int, Frame>();
	private readonly Dictionary<ushort, Subscription> subscriptions = new Dictionary<ushort, Subscription>();

	private class Subscription
	{
		public uint opCode;
		public IntPtr key;
		public MessageCallback callback;
	}

	internal Connection(String address)
	{
		int port;
		String host = Frame.host(address, DefaultPort, out port);
		tcp = new TcpClient();
		try {
			if (!tcp.ConnectAsync(host, port).Wait(connectTimeout)) {
				tcp.Close();
				return;
			}
			stream = tcp.GetStream();
			input = new BinaryReader(stream);
			// The unit's first frame grants the client id, the session id and the privilege level.
			stream.ReadTimeout = connectTimeout;
			Frame grant = Frame.read(input);
			stream.ReadTimeout = Timeout.Infinite;
			clientId = grant.header.clientId;
			sessionId = grant.header.sessionId;
			privilegeLevel = (int) Frame.bigEndian(grant.payload);
		} catch (AggregateException) {
			tcp.Close();
			return;
		} catch (IOException) {
			close();
			return;
		}
		ownAddress = Frame.bigEndian(((IPEndPoint) tcp.Client.LocalEndPoint).Address.GetAddressBytes());
		reader = new Thread(readFrames);
		reader.IsBackground = true;
		reader.Start();
	}

	/// <summary>
	/// 0 and the reply payload for a reply; the unit's status for an error reply.
	/// </summary>
	internal int request(int timeout, uint opCode, byte[] payload, out byte[] reply)
	{
		reply = null;
		lock (this) {
			if (stream == null) {
				return RcpClient.ErrorNoConnection;
			}
			Frame f = newRequest(opCode, payload);
			int id = f.header.transactionId;
			replies[id] = null;
			send(f);
			DateTime end = DateTime.UtcNow.AddMilliseconds(timeout);
			Frame answer;
			while ((answer = replies[id]) == null && stream != null) {
				int left = (int) (end - DateTime.UtcNow).TotalMilliseconds;
				if (left <= 0) {
					break;
				}
				Monitor.Wait(this, left);
			}
			replies.Remove(id);
			if (answer == null) {
				return stream == null ? RcpClient.ErrorNoConnection : RcpClient.ErrorTimeout;
			}
			reply = answer.payload;
			return answer.header.action == Frame.Error ? answer.header.status : 0;
		}
	}

	private Frame newRequest(uint opCode, byte[] payload)
	{
		Frame f = new Frame(opCode, Frame.Request, payload);
		f.header.transactionId = ++transaction;
		f.header.clientId = clientId;
		f.header.num = num;
		f.header.sessionId = sessionId;
		return f;
	}

	private void send(Frame f)
	{
		try {
			f.write(stream);
			sent = true;
		} catch (IOException) {
			close();
		}
	}

	private void readFrames()
	{
		try {
			for (;;) {
				Frame f = Frame.read(input);
				lock (this) {
					heard = true;
					if (replies.ContainsKey(f.header.transactionId) && f.header.action != Frame.Message) {
						replies[f.header.transactionId] = f;
						Monitor.PulseAll(this);
					}
				}
				if (f.header.action == Frame.Message) {
					deliver(f);
				}
			}
		} catch (IOException) {
		} catch (ObjectDisposedException) {
		}
		close();
	}

	/// <summary>
	/// Hands a message to every subscription for its opcode.
	/// </summary>
	private unsafe void deliver(Frame f)
	{
		List<Subscription> targets = new List<Subscription>();
		lock (this) {
			foreach (Subscription s in subscriptions.Values) {
				if (s.opCode == f.header.opCode) {
					targets.Add(s);
				}
			}
		}
		RcpHeader hdr = f.header;
		foreach (Subscription s in targets) {
			RcpInputStream *payload = RcpInputStream.create(f.payload);
			s.callback(s.key, &hdr, payload);
			RcpInputStream.destroy(payload);
		}
	}

	internal void subscribe(ushort number, uint opCode, IntPtr key, MessageCallback cb)
	{
		Subscription s = new Subscription();
		s.opCode = opCode;
		s.key = key;
		s.callback = cb;
		lock (this) {
			subscriptions[number] = s;
		}
	}

	internal void unsubscribe(ushort number)
	{
		lock (this) {
			subscriptions.Remove(number);
		}
	}

	/// <summary>
	/// Sends a live check when the connection was idle for a whole interval, and closes it when
	/// the unit sent nothing in the interval after a live check.
	/// </summary>
	internal void setLiveCheckInterval(int interval)
	{
		lock (this) {
			if (stream == null) {
				return;
			}
			if (liveCheckTimer == null) {
				liveCheckTimer = new Timer(liveCheck);
			}
			int period = interval > 0 ? interval : Timeout.Infinite;
			liveCheckTimer.Change(period, period);
		}
	}

	private void liveCheck(object state)
	{
		lock (this) {
			if (stream == null) {
				return;
			}
			if (liveCheckSent && !heard) {
				close();
				return;
			}
			liveCheckSent = !heard && !sent;
			heard = sent = false;
			if (liveCheckSent) {
				send(newRequest(Frame.LiveCheck, new byte[0]));
				sent = false;
			}
		}
	}

	internal void close()
	{
		lock (this) {
			if (stream == null) {
				return;
			}
			stream.Close();
			tcp.Close();
			stream = null;
			if (liveCheckTimer != null) {
				liveCheckTimer.Dispose();
			}
			Monitor.PulseAll(this);
		}
	}

	/// <summary>
	/// Closes the connection and waits for the reader thread to end.
	/// </summary>
	internal void disconnect()
	{
		close();
		if (reader != null && reader != Thread.CurrentThread) {
			reader.Join();
		}
	}
}
}

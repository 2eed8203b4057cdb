// Stand-in for a network video unit, which can't be had here: a plain in-process device that the
// tests and the example start on free loopback ports. It answers the rcpplus client stand-in's
// frames (Frame.cs) over TCP and discovery datagrams over UDP.
namespace Stubs {
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using rcpplus;

public class UnitStandIn : IDisposable
{
	// Error statuses of the stand-in's own.
	public const int StatusNoValue = 1;
	public const int StatusInvalidSession = 2;

	private const uint AutoDetectMagic = 0x52435055;

	public readonly int port;
	public readonly int scanPort;

	/// <summary>
	/// While false, requests get no reply.
	/// </summary>
	public volatile bool answering = true;

	public byte[] firmware;
	public readonly List<KeyValuePair<short, uint>> discoveries = new List<KeyValuePair<short, uint>>();

	private readonly int privilegeLevel;
	private readonly TcpListener listener;
	private readonly UdpClient udp;
	private readonly Random random = new Random();
	private readonly Dictionary<ushort, byte[]> values = new Dictionary<ushort, byte[]>();
	private readonly List<Peer> peers = new List<Peer>();
	private readonly List<ushort> videoConnections = new List<ushort>();
	private ushort lastClientId;
	private uint scans;

	private class Peer
	{
		public TcpClient tcp;
		public BinaryReader input;
		public ushort clientId;
		public uint sessionId;

		public void send(Frame f)
		{
			lock (this) {
				f.write(tcp.GetStream());
			}
		}
	}

	public UnitStandIn(int privilegeLevel)
	{
		this.privilegeLevel = privilegeLevel;
		listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		port = ((IPEndPoint) listener.LocalEndpoint).Port;
		udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
		scanPort = ((IPEndPoint) udp.Client.LocalEndPoint).Port;
		start(accept);
		start(answerScans);
	}

	/// <summary>
	/// "127.0.0.1:port", the address a client connects to.
	/// </summary>
	public String address
	{
		get { return "127.0.0.1:" + port; }
	}

	private static void start(ThreadStart work)
	{
		Thread t = new Thread(work);
		t.IsBackground = true;
		t.Start();
	}

	private void accept()
	{
		try {
			for (;;) {
				Peer peer = new Peer();
				peer.tcp = listener.AcceptTcpClient();
				peer.input = new BinaryReader(peer.tcp.GetStream());
				lock (this) {
					peer.clientId = ++lastClientId;
					peer.sessionId = (uint) random.Next(1, int.MaxValue);
					peers.Add(peer);
				}
				Frame grant = new Frame(0, Frame.Reply, Frame.bigEndian((uint) privilegeLevel));
				grant.header.clientId = peer.clientId;
				grant.header.sessionId = peer.sessionId;
				peer.send(grant);
				start(() => serve(peer));
			}
		} catch (SocketException) {
		} catch (ObjectDisposedException) {
		}
	}

	private void serve(Peer peer)
	{
		try {
			for (;;) {
				Frame request = Frame.read(peer.input);
				if (answering) {
					peer.send(answer(peer, request));
				}
			}
		} catch (IOException) {
		} catch (ObjectDisposedException) {
		}
		lock (this) {
			peers.Remove(peer);
		}
	}

	private Frame answer(Peer peer, Frame request)
	{
		uint op = request.header.opCode;
		Frame reply = new Frame(op, Frame.Reply, new byte[0]);
		reply.header.transactionId = request.header.transactionId;
		reply.header.clientId = peer.clientId;
		reply.header.sessionId = peer.sessionId;
		lock (this) {
			if (request.header.sessionId != peer.sessionId) {
				fail(reply, StatusInvalidSession);
			} else if (op == Frame.ConnectTo) {
				videoConnections.Add(peer.clientId);
			} else if (op == Frame.DisconnectFrom) {
				videoConnections.Remove(peer.clientId);
			} else if (op == Frame.GetActiveConnectionList) {
				RcpOutputStream s = new RcpOutputStream();
				s.init();
				foreach (ushort id in videoConnections) {
					s.writeUShort(id);
				}
				reply.payload = s.release();
			} else if (op == Frame.FirmwareUpload) {
				firmware = request.payload;
			} else if ((op & 0xff) == 0x31) {
				values[(ushort) (op >> 16)] = request.payload;
				Frame message = new Frame(op, Frame.Message, request.payload);
				message.header.clientId = peer.clientId;
				foreach (Peer p in peers) {
					p.send(message);
				}
			} else if ((op & 0xff) == 0x30 && !values.TryGetValue((ushort) (op >> 16), out reply.payload)) {
				reply.payload = new byte[0];
				fail(reply, StatusNoValue);
			}
		}
		return reply;
	}

	private static void fail(Frame reply, int status)
	{
		reply.header.action = Frame.Error;
		reply.header.status = status;
	}

	/// <summary>
	/// Answers each discovery datagram with a 32-byte auto-detect reply.
	/// </summary>
	private unsafe void answerScans()
	{
		try {
			for (;;) {
				IPEndPoint from = null;
				byte[] datagram = udp.Receive(ref from);
				RcpInputStream *s = RcpInputStream.create(datagram);
				short mode = (short) s->readULong();
				uint flags = s->readULong();
				RcpInputStream.destroy(s);
				byte[] reply = autoDetectReply();
				lock (this) {
					discoveries.Add(new KeyValuePair<short, uint>(mode, flags));
				}
				udp.Send(reply, reply.Length, from);
			}
		} catch (SocketException) {
		} catch (ObjectDisposedException) {
		}
	}

	private byte[] autoDetectReply()
	{
		RcpOutputStream s = new RcpOutputStream();
		s.init();
		lock (this) {
			s.writeULong(AutoDetectMagic);
			s.writeULong(++scans);
			foreach (byte b in new byte[] { 0x02, 0, 0, 0, 0, 0x01 }) {
				s.writeOctet(b);	// a locally administered hardware address
			}
			s.writeOctet(1);		// version
			s.writeOctet(1);		// hardware type
			s.writeULong(0x7f000001);	// 127.0.0.1
			s.writeULong(0xff000000);	// 255.0.0.0
			s.writeULong(0);		// no gateway
			s.writeOctet(0);		// flavor
			s.writeOctet((byte) peers.Count);
			s.writeOctet(0);
			s.writeOctet(0);
		}
		return s.release();
	}

	public void Dispose()
	{
		listener.Stop();
		udp.Close();
		lock (this) {
			foreach (Peer p in peers) {
				p.tcp.Close();
			}
		}
	}
}
}

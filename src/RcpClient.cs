/*
 * Wraps a native RCP client held in pClient, which a subclass must supply through setClient before
 * any other call. Most methods cast pClient, forward to the native object and pass results back
 * unchanged. For a message subscription, the callback is stored under a GCHandle key from
 * RcpSystem with keep set. Native code then calls the shared onMessage with that key for each
 * message, and onMessage looks up the callback and invokes it. The key stays allocated until
 * unsubscribeMessageCallback frees it.
 */
namespace Britetec.RcpPlus {
	using System;
	using System.Runtime.InteropServices;
	using Britetec.RcpPlus;

	public class RcpClient
	{
		protected unsafe void *pClient;

		/// <summary>
		/// Every subscription shares this one delegate instance, and the static field keeps it
		/// reachable while native code may still call through it.
		/// </summary>
		private static unsafe readonly rcpplus.MessageCallback messageCallback = onMessage;

		protected RcpClient()
		{
		}

		/// <summary>
		/// Keeps cb and its object behind a key until unsubscribeMessageCallback, and has the
		/// native client hand each message with opCode to onMessage under that key.
		/// </summary>
		public unsafe int subscribeMessageCallback(OpCode opCode, RcpCallback cb, Object @object)
		{
			IntPtr key = RcpSystem.pushCallback(cb, @object, true);
			((rcpplus.RcpClient *)pClient)->subscribeMessage((uint) opCode, key, messageCallback);
			// The returned id is the handle key itself, and unsubscribeMessageCallback turns it
			// back into an IntPtr to free the entry.
			return key.ToInt32();
		}

		private static unsafe void onMessage(IntPtr key, rcpplus.RcpHeader *hdr, rcpplus.RcpInputStream *payload)
		{
			RcpCallback cb = null;
			Object @object = null;
			// Subscriptions push with keep set, so this lookup leaves the handle allocated and
			// later messages with the same key still find their callback.
			RcpSystem.popCallback(key, ref cb, ref @object);

			RcpHeader header = new RcpHeader();
			header.opCode = (OpCode) hdr->opCode;
			header.action = hdr->action;
			header.transactionId = hdr->transactionId;
			header.clientId = hdr->clientId;
			header.num = hdr->num;
			header.sessionId = hdr->sessionId;
			header.status = hdr->status;
			// The payload is wrapped without being taken over, because the wrapping constructor
			// leaves pOwnNative null.
			cb(@object, header, new RcpInputStream(payload));
		}

		public unsafe void unsubscribeMessageCallback(int id)
		{
			((rcpplus.RcpClient *)pClient)->unsubscribeMessage((ushort) id);
			IntPtr key = new IntPtr(id);
			RcpSystem.freeCallback(key);
		}

		public unsafe void disconnect()
		{
			((rcpplus.RcpClient *)pClient)->disconnect();
		}

		public unsafe int sendRequest(int timeout, OpCode opCode, RcpOutputStream payload, RcpInputStream response)
		{
			return ((rcpplus.RcpClient*)pClient)->sendRequest(
				timeout, (uint) opCode,
				(rcpplus.RcpOutputStream*) payload.getNative(),
				(rcpplus.RcpInputStream*) response.getNative());
		}

		public unsafe int sendRequest(int timeout, OpCode opCode, RcpInputStream response)
		{
			return ((rcpplus.RcpClient*)pClient)->sendRequest(
				timeout, (uint) opCode,
				(rcpplus.RcpInputStream*) response.getNative());
		}

		public unsafe int sendRequest(int timeout, OpCode opCode, RcpOutputStream payload)
		{
			return ((rcpplus.RcpClient*)pClient)->sendRequest(
				timeout, (uint) opCode,
				(rcpplus.RcpOutputStream*) payload.getNative(), null, 0);
		}

		public unsafe int sendRequest(int timeout, OpCode opCode)
		{
			// Sends a freshly created, empty payload stream rather than none.
			RcpOutputStream payload = new RcpOutputStream();
			return ((rcpplus.RcpClient*)pClient)->sendRequest(
				timeout, (uint) opCode,
				(rcpplus.RcpOutputStream*) payload.getNative(), null, 0);
		}

		public unsafe int startFirmwareUpload(String path)
		{
			// The ANSI copy of the path is freed once the native call has returned, and its result
			// is passed back as is.
			IntPtr param = Marshal.StringToHGlobalAnsi(path);
			int ret = ((rcpplus.RcpClient*)pClient)->startFirmwareUpload((sbyte *) param.ToPointer());

			Marshal.FreeHGlobal(param);

			return ret;
		}

		public unsafe ushort getNum()
		{
			return ((rcpplus.RcpClient*)pClient)->getNum();
		}

		public unsafe uint getSessionId()
		{
			return ((rcpplus.RcpClient*)pClient)->getSessionId();
		}

		public unsafe void setNum(ushort value)
		{
			((rcpplus.RcpClient*)pClient)->setNum(value);
		}

		public unsafe void setSessionId(uint value)
		{
			((rcpplus.RcpClient*)pClient)->setSessionId(value);
		}

		public unsafe int getPrivilegeLevel()
		{
			return ((rcpplus.RcpClient*)pClient)->getPrivilegeLevel();
		}

		public unsafe ushort getClientId()
		{
			return ((rcpplus.RcpClient*)pClient)->getClientId();
		}

		public unsafe bool isEncrypted()
		{
			return ((rcpplus.RcpClient*)pClient)->isEncrypted();
		}

		public uint getOwnAddress()
		{
			// getOwnAddress and setConnectTimeout call static native members, so their effect does
			// not depend on which client they are called on.
			return rcpplus.RcpClient.getOwnAddress();
		}

		public void setConnectTimeout(int time)
		{
			rcpplus.RcpClient.setConnectTimeout(time);
		}

		public unsafe void setLiveCheckInterval(int interval)
		{
			((rcpplus.RcpClient*)pClient)->setLiveCheckInterval(interval);
		}

		protected unsafe void setClient(void *client)
		{
			this.pClient = client;
		}

		public void releaseClient()
		{
			GC.SuppressFinalize(this);
		}
	};
}

/*
 * Replay client over a native replay connection. The constructor creates that connection from an
 * address and stores the single pointer as both the base client and the replay client. The
 * playback methods forward to that pointer, while the methods inherited from RcpClient reach the
 * same object through pClient.
 */
namespace Britetec.RcpPlus {
    using System;
    using System.Runtime.InteropServices;
    using Britetec.RcpPlus;

    public class RcpReplayClient : RcpClient
    {
        private unsafe void *pReplayClient;

        /// <summary>
        /// Connects to the unit at "host[:port]"; the ANSI copy of the address is freed after the
        /// call.
        /// </summary>
        public unsafe RcpReplayClient(String address)
        {
            IntPtr param = Marshal.StringToHGlobalAnsi(address);
            rcpplus.RcpReplayClient *client = rcpplus.RcpReplayClient.create((sbyte *) param.ToPointer());

            Marshal.FreeHGlobal(param);

            // setReplayClient copies pClient rather than its argument, so setClient must run
            // first. In the other order, pReplayClient would be left null.
            setClient(client);
            setReplayClient(client);
        }

        public unsafe void seek(uint time)
        {
            ((rcpplus.RcpReplayClient *)pReplayClient)->seek(time);
        }

        public unsafe void seekUtc(uint time, int skip)
        {
            ((rcpplus.RcpReplayClient *)pReplayClient)->seekUtc(time, skip);
        }

        public unsafe void play(int speed)
        {
            ((rcpplus.RcpReplayClient *)pReplayClient)->play(speed);
        }

        public unsafe void setVcdLayer(int layer)
        {
            ((rcpplus.RcpReplayClient *)pReplayClient)->setVcdLayer(layer);
        }

        public unsafe int getCurrentLocaltimeOffset()
        {
            return ((rcpplus.RcpReplayClient *)pReplayClient)->getCurrentLocaltimeOffset();
        }

        protected unsafe void setReplayClient(void *replayClient)
        {
            // The value comes from pClient, so the result depends on setClient having already run.
            pReplayClient = pClient;
        }

        public void releaseReplayClient()
        {
            GC.SuppressFinalize(this);
        }
    };
}

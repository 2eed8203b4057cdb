/*
 * Reads incoming payload values from a native input stream. The stream is either created here,
 * empty or filled from a byte array, or handed in by native code, as in RcpClient's message
 * callback. pOwnNative is set only when this object created the stream and is null for a wrapped
 * one. Every read goes through pNative.
 */
namespace Britetec.RcpPlus {
    using System;
    using System.Runtime.InteropServices;
    using Britetec.RcpPlus;

    public class RcpInputStream
    {
        private unsafe void *pNative;
        private unsafe void *pOwnNative;

        public unsafe RcpInputStream(byte []buffer)
        {
            int size = buffer.Length;

            rcpplus.RcpInputStream *tmp = rcpplus.RcpInputStream.create();
            pNative = pOwnNative = tmp;

            IntPtr buf_ptr;
            // prepareBuffer(size) returns a native area of size bytes, which Marshal.Copy fills.
            // The stream then holds a copy of buffer, so later changes to the array do not reach
            // it.
            buf_ptr = new IntPtr(tmp->prepareBuffer(size));
            Marshal.Copy(buffer, 0, buf_ptr, size);
        }

        public unsafe RcpInputStream()
        {
            pNative = pOwnNative = rcpplus.RcpInputStream.create();
        }

        public unsafe RcpInputStream(rcpplus.RcpInputStream *ris)
        {
            pNative = ris;
            pOwnNative = null;
        }

        public unsafe int read(byte []buffer, int index, int count)
        {
            rcpplus.RcpInputStream *tmp = (rcpplus.RcpInputStream *) pNative;

            // Clamps count to what is left. For example, with 10 bytes available and count 16, it
            // copies 10 bytes and returns 10, so callers must use the return value.
            tmp->checkReadBoundary();
            int avail = tmp->available();
            if (avail < count) {
                count = avail;
            }

            IntPtr buf_ptr;
            buf_ptr = new IntPtr(tmp->read(count));
            Marshal.Copy(buf_ptr, buffer, index, count);
            return count;
        }

        /// <summary>
        /// Same clamping as the byte overload, counted in chars of two bytes each.
        /// </summary>
        public unsafe int read(char []buffer, int index, int count)
        {
            rcpplus.RcpInputStream *tmp = (rcpplus.RcpInputStream *) pNative;

            tmp->checkReadBoundary();
            // Odd leftover bytes are not read: 7 available bytes give 3 chars, which reads 6 bytes
            // and leaves 1.
            int avail = tmp->available() / 2;
            if (avail < count) {
                count = avail;
            }

            IntPtr buf_ptr;
            buf_ptr = new IntPtr(tmp->read(count * 2));
            Marshal.Copy(buf_ptr, buffer, index, count);
            return count;
        }

        public unsafe byte readOctet()
        {
            return ((rcpplus.RcpInputStream *)pNative)->readOctet();
        }

        public unsafe uint readULong()
        {
            return ((rcpplus.RcpInputStream *)pNative)->readULong();
        }

        public unsafe int available()
        {
            return ((rcpplus.RcpInputStream *)pNative)->available();
        }

        public unsafe void *getNative()
        {
            return pNative;
        }

        public void releaseStream()
        {
            GC.SuppressFinalize(this);
        }
    };
}

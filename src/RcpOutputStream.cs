/*
 * Builds outgoing message payloads in a native output stream. RcpOutputStream creates the native
 * stream and writes each value through it, first copying managed strings and arrays into native
 * memory. Each subclass creates a stream holding exactly one value, written in its constructor, so
 * the object can be passed directly to RcpClient.sendRequest as a payload. getNative exposes the
 * stream pointer that sendRequest hands to the native client.
 */
namespace Britetec.RcpPlus {
    using System;
    using System.Runtime.InteropServices;
    using Britetec.RcpPlus;

    public class RcpOutputStream
    {
        private unsafe void *pNative;

        public unsafe RcpOutputStream()
        {
            pNative = rcpplus.RcpOutputStream.create();
        }

        /// <summary>
        /// Encodes true as 1 and false as 0 in a single octet, the same encoding RcpFlag uses.
        /// </summary>
        public unsafe void writeFlag(bool v)
        {
            ((rcpplus.RcpOutputStream *)pNative)->writeOctet((byte)(v?1:0));
        }

        public unsafe void writeOctet(byte v)
        {
            ((rcpplus.RcpOutputStream *)pNative)->writeOctet(v);
        }

        public unsafe void writeUShort(ushort v)
        {
            ((rcpplus.RcpOutputStream *)pNative)->writeUShort(v);
        }

        public unsafe void writeULong(uint v)
        {
            ((rcpplus.RcpOutputStream *)pNative)->writeULong(v);
        }

        public unsafe void writeInt(int v)
        {
            ((rcpplus.RcpOutputStream*)pNative)->writeInt(v);
        }

        public unsafe void write(byte []buffer, int index, int count)
        {
            // prepareBuffer reserves count bytes at the end of the stream and returns where they
            // start, and Marshal.Copy then fills them from buffer starting at index.
            IntPtr buf_ptr;
            buf_ptr = new IntPtr(((rcpplus.RcpOutputStream*)pNative)->prepareBuffer(count));
            Marshal.Copy(buffer, index, buf_ptr, count);
        }

        /// <summary>
        /// Reserves two bytes for each of the count chars and copies them in.
        /// </summary>
        public unsafe void write(char []buffer, int index, int count)
        {
            IntPtr buf_ptr;
            buf_ptr = new IntPtr(((rcpplus.RcpOutputStream*)pNative)->prepareBuffer(count * 2));
            // Marshal.Copy counts in chars, so count chars exactly fill the count * 2 reserved
            // bytes. For example, 3 chars reserve and fill 6 bytes.
            Marshal.Copy(buffer, index, buf_ptr, count);
        }

        public unsafe void writeWString(String @string)
        {
            IntPtr tmp;
            // The string is copied to native memory as UTF-16 with a terminating zero. The native
            // call reads it from there, and the copy is freed after that call returns.
            tmp = Marshal.StringToHGlobalUni(@string);
            ((rcpplus.RcpOutputStream*)pNative)->writeWString((char *)tmp.ToPointer());
            Marshal.FreeHGlobal(tmp);
        }

        public unsafe void writeString(String @string)
        {
            IntPtr tmp;
            tmp = Marshal.StringToHGlobalAnsi(@string);
            sbyte *t = (sbyte *) tmp.ToPointer();
            sbyte *t2 = t;
            // The loop increments before it tests, so it never examines the first byte. This check
            // stops an empty string from scanning past its terminator.
            if (*t != 0) {
                while (*++t2 != 0);
            }

            // l counts the bytes before the terminator: for "abc", t2 stops at offset 3, so l is
            // 3.
            int l = (int) (t2 - t);

            ((rcpplus.RcpOutputStream*)pNative)->writeString(t, l + 1);
            Marshal.FreeHGlobal(tmp);
        }

        public unsafe void writeHostId(String @string)
        {
            IntPtr tmp;
            // Unlike writeString, this passes no length, so the native call gets only the
            // zero-terminated ANSI copy.
            tmp = Marshal.StringToHGlobalAnsi(@string);
            ((rcpplus.RcpOutputStream*)pNative)->writeHostId((sbyte *)tmp.ToPointer());
            Marshal.FreeHGlobal(tmp);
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

    public class RcpFlag : RcpOutputStream
    {
        public RcpFlag(bool value)
        {
            // If the write throws, constructed stays false and the finally block calls
            // releaseStream before the exception leaves the constructor. On success nothing extra
            // runs. The other subclasses below repeat this pattern.
            bool constructed = false;
            try {
                this.writeOctet((byte) (value?1:0));
                constructed = true;
            } finally {
                if (!constructed) {
                    this.releaseStream();
                }
            }
        }
        /// <summary>
        /// Like releaseStream, it only suppresses finalization of this object and writes nothing.
        /// </summary>
        public void releaseValue()
        {
            GC.SuppressFinalize(this);
        }
    };

    public class RcpOctet : RcpOutputStream
    {
        public RcpOctet(byte octet)
        {
            bool constructed = false;
            try {
                this.writeOctet(octet);
                constructed = true;
            } finally {
                if (!constructed) {
                    this.releaseStream();
                }
            }
        }
        public void releaseValue()
        {
            GC.SuppressFinalize(this);
        }
    };

    public class RcpUShort : RcpOutputStream
    {
        public RcpUShort(ushort val)
        {
            bool constructed = false;
            try {
                this.writeUShort(val);
                constructed = true;
            } finally {
                if (!constructed) {
                    this.releaseStream();
                }
            }
        }
        public void releaseValue()
        {
            GC.SuppressFinalize(this);
        }
    };

    public class RcpULong : RcpOutputStream
    {
        public RcpULong(uint val)
        {
            bool constructed = false;
            try {
                this.writeULong(val);
                constructed = true;
            } finally {
                if (!constructed) {
                    this.releaseStream();
                }
            }
        }
        public void releaseValue()
        {
            GC.SuppressFinalize(this);
        }
    };

    public class RcpInt : RcpOutputStream
    {
        public RcpInt(int val)
        {
            bool constructed = false;
            try {
                this.writeInt(val);
                constructed = true;
            } finally {
                if (!constructed) {
                    this.releaseStream();
                }
            }
        }
        public void releaseValue()
        {
            GC.SuppressFinalize(this);
        }
    };

    public class RcpString : RcpOutputStream
    {
        public RcpString(String val)
        {
            bool constructed = false;
            try {
                // Written with writeString, so the payload also carries the terminating zero byte.
                this.writeString(val);
                constructed = true;
            } finally {
                if (!constructed) {
                    this.releaseStream();
                }
            }
        }
        public void releaseValue()
        {
            GC.SuppressFinalize(this);
        }
    };

    public class RcpWString : RcpOutputStream
    {
        public RcpWString(String val)
        {
            bool constructed = false;
            try {
                // Written as UTF-16 through writeWString.
                this.writeWString(val);
                constructed = true;
            } finally {
                if (!constructed) {
                    this.releaseStream();
                }
            }
        }
        public void releaseValue()
        {
            GC.SuppressFinalize(this);
        }
    };
}

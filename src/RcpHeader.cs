using Britetec.RcpPlus;

namespace Britetec.RcpPlus {
    /// <summary>
    /// Plain field holder for the header values of one protocol message; RcpClient fills it for
    /// each message that it hands to a subscribed callback.
    /// </summary>
    public class RcpHeader {
        public OpCode opCode;
        public byte action;
        public int transactionId;
        public ushort clientId;
        public ushort num;
        public uint sessionId;
        public int status;
    }

}

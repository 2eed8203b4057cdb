/*
 * Gives numeric RTP payload type codes names; each member's value is the code for that format.
 */
using System;

namespace Britetec.RcpPlus
{
    /// <summary>
    /// Enum RtpPayloadType
    /// </summary>
    public enum RtpPayloadType
    {
        RtpPayload_PCMU=0,              /* RFC 1890 */
        RtpPayload_PCMA=8,              /* RFC 1890 */
        RtpPayload_H261=31,
        RtpPayload_Mpeg2Video=32,
        RtpPayload_Mpeg2Transport=33,
        RtpPayload_Mpeg4Video=34,
    
        /// <summary>
        /// 97 falls in RTP's dynamic payload type range.
        /// </summary>
        RtpPayload_Aux=97,

        RtpPayload_RAW=255
    };
}

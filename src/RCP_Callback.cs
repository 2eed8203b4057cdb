using System;

namespace Britetec.RcpPlus
{
    /// <summary>
    /// Delegate RcpCallback
    /// </summary>
    /// <param name="object">The object.</param>
    /// <param name="hdr">The HDR.</param>
    /// <param name="payload">The payload.</param>
    public delegate void RcpCallback(Object @object, RcpHeader hdr, RcpInputStream payload);
}

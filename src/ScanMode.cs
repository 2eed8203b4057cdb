using System;

namespace Britetec.RcpPlus
{
    /// <summary>
    /// Enum ScanMode
    /// </summary>
    public enum ScanMode
    {
        /// <summary>
        /// These are single-bit flags meant to be combined with bitwise OR. Each new value must be
        /// a distinct power of two, and because the enum lacks Flags, ToString prints combined
        /// values as numbers.
        /// </summary>
        ReportDetails=0x0001,   /* Detailed per unit report (list attributes) */
        KeepDetails=0x0002,     /* Return detailed info on all units in ScanForUnits() */
        KeepXmlDetails=0x0004,  /* Return Xml packet on all units in ScanForUnits() */
        UseMulticast=0x0008     /* Use Multicast discovery instead of old plain text UDP */
    };
}

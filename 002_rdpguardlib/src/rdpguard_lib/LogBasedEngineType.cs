/*
 * Names the log-based engine kinds, plus a value for unrecognized ones.
 */
using PcapDotNet.Core;
using PcapDotNet.Packets;
using System.Timers;

namespace rdpguard_lib
{
    #region Enums
    public enum LogBasedEngineType
    {
        MailEnable,
        Kerio,
        hMailServer,
        MsExchange,
        /// <summary>
        /// The explicit -1 keeps it apart from the others, which are implicitly numbered 0 to 3.
        /// </summary>
        Unknown = -1
    }
    #endregion Enums
}

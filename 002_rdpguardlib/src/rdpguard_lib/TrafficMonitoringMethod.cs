namespace rdpguard_lib
{
    /// <summary>
    /// Methods used for traffic monitoring (RDP, VNC)
    /// </summary>
    public enum TrafficMonitoringMethod
    {
        /// <summary>
        /// Sockets
        /// </summary>
        RawSockets,

        /// <summary>
        /// WinPcap
        /// </summary>
        WinPcap,

        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = -1
    }
}

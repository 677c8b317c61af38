namespace rdpguard_lib
{
    /// <summary>
    /// Methods used for protocol monitoring (like POP3, IMAP, FTP, SMTP)
    /// </summary>
    public enum ProtocolMonitoringMethod
    {
        /// <summary>
        /// Get protocol activity from input network traffic
        /// </summary>
        Traffic,

        /// <summary>
        /// Get protocol activity by parsing application log files
        /// </summary>
        Logs,

        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = -1
    }
}

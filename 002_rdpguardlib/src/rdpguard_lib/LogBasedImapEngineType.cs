namespace rdpguard_lib
{
    /// <summary>
    /// Log based IMAP engines currently supported
    /// </summary>
    public enum LogBasedImapEngineType
    {
        /// <summary>
        /// MailEnable
        /// </summary>
        MailEnable = 0,
        
        /// <summary>
        /// Kerio
        /// </summary>
        Kerio,
        
        /// <summary>
        /// hMailServer
        /// </summary>
        hMailServer,

        /// <summary>
        /// MS Exchange
        /// </summary>
        MsExchange,

        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = -1
    }
}

namespace rdpguard_lib
{
    /// <summary>
    /// Describes an event type
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// IP blocked
        /// </summary>
        IPBlocked = 0,

        /// <summary>
        /// IP unblocked
        /// </summary>
        IPUnblocked,

        /// <summary>
        /// User logged in
        /// </summary>
        UserLoggedIn,

        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = -1
    }
}

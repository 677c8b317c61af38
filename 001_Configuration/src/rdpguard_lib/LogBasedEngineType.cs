/*
 * Names three engine types plus an Unknown fallback.
 */
namespace rdpguard_lib
{
    public enum LogBasedEngineType
    {
        /// <summary>
        /// Kerio and hMailServer implicitly take 1 and 2.
        /// </summary>
        MailEnable = 0, Kerio, hMailServer,
        /// <summary>
        /// Unknown is -1, outside the 0-based sequence.
        /// </summary>
        Unknown = -1
    }
}

/*
 * Service types for hMailServer entries, numbered 0 to 8 with Unknown at -1, so a default value
 * reads as SMTPC.
 */
namespace rdpguard_lib
{
    public enum hMailServerServiceType
    {
        SMTPC = 0,
        SMTPD = 1,
        POP3C = 2,
        POP3D = 3,
        IMAPD = 4,
        APPLC = 5,
        DEBUG = 6,
        ERROR = 7,
        TCPIP = 8,
        Unknown = -1
    }
}

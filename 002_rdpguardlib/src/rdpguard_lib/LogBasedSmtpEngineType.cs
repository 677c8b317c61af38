/*
 * Names SMTP engines; MailEnable is implicitly zero, so it is the default value.
 */
namespace rdpguard_lib
{
    public enum LogBasedSmtpEngineType
    {
        MailEnable,
        Kerio,
        hMailServer,
        MsExchange,
        IbmDomino,
        Unknown = -1
    }
}

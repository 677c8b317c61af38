/*
 * Names POP3 engines; implicit numbering makes MailEnable zero, so it is the default value.
 */
namespace rdpguard_lib
{
    public enum LogBasedPop3EngineType
    {
        MailEnable,
        Kerio,
        hMailServer,
        MsExchange,
        Unknown = -1
    }
}

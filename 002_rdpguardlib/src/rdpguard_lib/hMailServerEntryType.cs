/*
 * Classes an hMailServer entry as SENT or RECEIVED, with UNKNOWN at -1.
 */
namespace rdpguard_lib
{
    public enum hMailServerEntryType
    {
        SENT = 0,
        RECEIVED = 1,
        UNKNOWN = -1
    }
}

/*
 * Kinds of custom action, numbered from zero, with Unknown set apart at -1.
 */
namespace rdpguard_lib
{
    public enum CustomActionType
    {
        SendMail = 0,
        HttpPost = 1,
        ProgramRun = 2,
        Unknown = -1
    }
}

/*
 * Maps each ErrorKind to a message text looked up in ResourceStringTable. Three fixed messages are
 * read once, when the class is first used. Kinds without their own case get a fallback text.
 */
using System;

public static class ErrorMessages
{
    public static readonly string DefaultMessage = ResourceStringTable.GetString(17342);
    public static readonly string WarningMessage = ResourceStringTable.GetString(17242);
    public static readonly string InfoMessage = ResourceStringTable.GetString(17290);
    public static string GetMessage(ErrorKind kind)
    {
        switch (kind)
        {
            case ErrorKind.b:
                return ResourceStringTable.GetString(16526);
            case ErrorKind.c:
                return ResourceStringTable.GetString(16472);
            case ErrorKind.d:
                return ResourceStringTable.GetString(16403);
            case ErrorKind.e:
                return ResourceStringTable.GetString(16872);
            case ErrorKind.i:
                return ResourceStringTable.GetString(16757);
            case ErrorKind.g:
                return ResourceStringTable.GetString(16692);
            // Kind h builds its text at call time: one table string and AppInfo.b fill a format
            // string, and another table string is appended after formatting.
            case ErrorKind.h:

                return
                    String.Format(
                        ResourceStringTable.GetString(17084), ResourceStringTable.GetString(17009), AppInfo.b) + ResourceStringTable.GetString(17018);

            // Any kind without its own case above gets this fallback text.
            default:
                return ResourceStringTable.GetString(17407);
        }
    }
}

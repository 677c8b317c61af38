using System;
using System.Diagnostics;

/// <summary>
/// Reports errors that the library swallows.
/// </summary>
public static class ck
{
    public static void a(Exception e)
    {
        Trace.TraceError(e.ToString());
    }
}

using System;
using System.Diagnostics;

namespace Configuration
{
    /// <summary>
    /// Debug output for failures that have no other place to go (the log itself, handlers).
    /// </summary>
    internal static class Diagnostics2
    {
        public static void Log(Exception ex) => Trace.WriteLine(ex);

        public static void rs(Exception ex) => Trace.WriteLine(ex);

        public static void rt(string message) => Trace.WriteLine(message);

        public static void OutputDebugString(Exception ex) => Debug.WriteLine(ex);
    }
}

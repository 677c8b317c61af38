using System;

namespace Configuration
{
    internal static class OsVersion
    {
        public static bool IsWindows7 => Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1;
    }
}

/*
 * Classifies the running Windows version from Environment.OSVersion, which is read again on every
 * property access.
 */
using System;

public static class WindowsVersion
{
    public static bool IsVistaOrSeven { get { return MajorVersion == 6 && MinorVersion <= 1; } }
    public static bool IsVistaOrLater { get { return MajorVersion >= 6; } }
    /// <summary>
    /// True for version 6.2 and above, or for any major version above 6.
    /// </summary>
    public static bool IsWindows8OrLater { get { return MajorVersion > 6 || MajorVersion == 6 && MinorVersion >= 2; } }

    private static int MajorVersion { get { return Environment.OSVersion.Version.Major; } }
    private static int MinorVersion { get { return Environment.OSVersion.Version.Minor; } }
}

using System;

/// <summary>
/// Compares the major and minor parts of Environment.OSVersion. On .NET Framework, without a
/// compatibility manifest, the version reported may be lower than the one actually installed.
/// </summary>
internal static class WindowsVersion
{
    public static bool IsWindows8OrLater => MajorVersion > 6 || (MajorVersion == 6 && MinorVersion >= 2);

    private static int MajorVersion => Environment.OSVersion.Version.Major;

    private static int MinorVersion => Environment.OSVersion.Version.Minor;
}

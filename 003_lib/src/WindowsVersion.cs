using System;

/// <summary>
/// Compares the major and minor parts of Environment.OSVersion. On .NET Framework, without a
/// compatibility manifest, the version reported may be lower than the one actually installed.
/// </summary>
internal static class WindowsVersion
{
    public static bool IsWindows8OrLater => MainReadSegment > 6 || (MainReadSegment == 6 && MinorReadSegment >= 2);

    private static int MainReadSegment => Environment.OSVersion.Version.Major;

    private static int MinorReadSegment => Environment.OSVersion.Version.Minor;
}

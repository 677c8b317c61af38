using System;

/// <summary>
/// Carries a parsed Version through an event.
/// </summary>
internal sealed class VersionEventArgs : EventArgs
{
    public Version ParsedVersion;

    public static VersionEventArgs Create(string versionString)
    {
        // Version.Parse throws on null or malformed input, so nothing is created for a bad string.
        return new VersionEventArgs { ParsedVersion = Version.Parse(versionString) };
    }

    public VersionEventArgs()
    {
    }
}

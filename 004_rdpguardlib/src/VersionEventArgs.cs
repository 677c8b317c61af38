#region Using Directives

using System;

#endregion

public class VersionEventArgs : EventArgs
{
    public Version Version;

    public string ToBuildString()
    {
        return Version.ToString(3);
    }

    public static VersionEventArgs Parse(string versionString)
    {
        return new VersionEventArgs {Version = System.Version.Parse(versionString)};
    }
}

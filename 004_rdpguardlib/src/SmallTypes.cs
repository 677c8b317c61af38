using System;
using System.IO;
using System.Reflection;

/// <summary>
/// A filter of a SearchCriteria, kept as JSON.
/// </summary>
public class QueryFilter
{
}

/// <summary>
/// The settings text a SettingsChangedArgs carries.
/// </summary>
public class SettingsData
{
    public string Text = string.Empty;

    public static SettingsData a(string data)
    {
        return new SettingsData { Text = data ?? string.Empty };
    }
}

/// <summary>
/// A resource with a version l, named per edition.
/// </summary>
public abstract class VersionedResource
{
    public System.Version l = new System.Version(0, 0);

    protected string a(VersionState state)
    {
        return string.Format("{0} {1}", state, l);
    }
}

/// <summary>
/// The running program: its name b, version l and build time q.
/// </summary>
public static class AppInfo
{
    private static readonly AssemblyName Name = (Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly).GetName();

    public static readonly string b = Name.Name;

    public static readonly string l = Name.Version.ToString();

    public static readonly DateTime q = File.GetLastWriteTimeUtc((Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly).Location);
}

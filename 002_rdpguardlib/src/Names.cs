using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// JSON key names of CodeHelper.
/// </summary>
internal static class pRegularExpression
{
    public const string cPattern = "Pattern";
    public const string cPatternAction = "PatternAction";
    public const string cIgnoreCase = "IgnoreCase";
    public const string cJustWarning = "JustWarning";
    public const string cDebugMode = "DebugMode";
    public const string cBanMinutes = "BanMinutes";
}

/// <summary>
/// JSON key names of ProfileInfo.
/// </summary>
internal static class pWinEventLog
{
    public const string cQueryXml = "QueryXml";
    public const string cReportName = "ReportName";
    public const string cReportURL = "ReportURL";
    public const string cReportPort = "ReportPort";
    public const string cReportParamName = "ReportParamName";
    public const string cReportParamPwd = "ReportParamPwd";
    public const string cJustWarning = "JustWarning";
    public const string cResults = "Results";
}

/// <summary>
/// Version of this program and its release channel.
/// </summary>
internal static class BuildInfo
{
    public static Version Version => Assembly.GetExecutingAssembly().GetName().Version;

    public const string Channel = "release";
}

/// <summary>
/// Licence state. No licence is activated on this machine and the licence server cannot be reached
/// (its stand-in refuses), so there is no key (cg_), no machine code (ch_) and no licence text (ci_).
/// </summary>
internal static class mq
{
    public static string cg_ => null;

    public static string ch_ => null;

    public static ByteMixer ci_ => new ByteMixer { j = false };

    public static string i(string machine) => null;

    public static string[] j(string machine) => new string[0];

    /// <summary>
    /// Deactivation: nothing is activated.
    /// </summary>
    public static void b()
    {
    }
}

/// <summary>
/// Log level names, by level and by their one-letter code.
/// </summary>
internal sealed class ErrorMessages
{
    public static readonly ErrorMessages Instance = new ErrorMessages();

    private static readonly Dictionary<Phase, string> Names = new Dictionary<Phase, string>
    {
        { Phase.Value0, "I" },
        { Phase.Value1, "W" },
        { Phase.Value2, "E" },
        { Phase.Value3, "D" }
    };

    public string this[Phase kind] => Names.TryGetValue(kind, out var name) ? name : "?";

    public Phase this[string code]
    {
        get
        {
            foreach (var pair in Names)
            {
                if (pair.Value == code)
                {
                    return pair.Key;
                }
            }
            return Phase.Unknown;
        }
    }
}

internal static class ProfileClassInfo
{
    public static string[] TitlesList => Enum.GetNames(typeof(ProfileClass));

    public static readonly Dictionary<ProfileClass, string> Titles = BuildNames<ProfileClass>();

    internal static Dictionary<T, string> BuildNames<T>()
    {
        var names = new Dictionary<T, string>();
        foreach (T value in Enum.GetValues(typeof(T)))
        {
            names[value] = value.ToString();
        }
        return names;
    }
}

internal static class OptionKindNames
{
    public static readonly Dictionary<OptionKind, string> list = ProfileClassInfo.BuildNames<OptionKind>();
}

internal static class GeoIPModeLabels
{
    public static readonly Dictionary<rdpguard.lib.GeoIPMode, string> Labels = ProfileClassInfo.BuildNames<rdpguard.lib.GeoIPMode>();
}

internal static class GeoIPDBVersionLabels
{
    public static readonly Dictionary<rdpguard.lib.GeoIPDBVersion, string> Labels = ProfileClassInfo.BuildNames<rdpguard.lib.GeoIPDBVersion>();
}

internal sealed class ProxyModeNames
{
    public static readonly ProxyModeNames Instance = new ProxyModeNames();

    public string this[Verdict value] => value.ToString();
}

/// <summary>
/// Display names of the block kinds.
/// </summary>
internal sealed class LabelCatalog
{
    public static readonly LabelCatalog Instance = new LabelCatalog();

    public string this[LabelKind kind] => kind.ToString();
}

/// <summary>
/// Addresses of the program's web pages and services. They are not in the source tree, so each is
/// empty and a request to it fails.
/// </summary>
internal static class UrlBuilder
{
    public static class AppPaths
    {
        public static readonly string CustomRoot = string.Empty;
    }

    public static class SupportInfo
    {
        public static readonly string SupportUrl = string.Empty;
    }

    public static class Branding
    {
        public static readonly string HomeUrl = string.Empty;
    }

    public static string FormatVersion(Version version) => version == null ? string.Empty : version.ToString(3);
}

/// <summary>
/// Fetches the text at an address (i) as a service task.
/// </summary>
internal sealed class CacheRecord : ServiceTask
{
    private readonly string address;

    public string i;

    public CacheRecord(string address)
    {
        this.address = address;
    }

    protected override string Description => address;

    protected override void Do()
    {
        var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(address);
        request.Proxy = ProxyFactory.GetDefaultProxy();
        using (var response = request.GetResponse())
        using (var reader = new System.IO.StreamReader(response.GetResponseStream()))
        {
            i = reader.ReadToEnd();
        }
    }
}

/// <summary>
/// The proxy set in the settings (ServiceSettings2.Reference), or the system's.
/// </summary>
internal static class ProxyFactory
{
    public static System.Net.IWebProxy GetDefaultProxy()
    {
        var profile = ServiceSettings2.Instance.Reference;
        if (profile == null || string.IsNullOrEmpty(profile.Host))
        {
            return System.Net.WebRequest.DefaultWebProxy;
        }
        var proxy = new System.Net.WebProxy(profile.Host, profile.Port);
        if (!string.IsNullOrEmpty(profile.UserName))
        {
            proxy.Credentials = new System.Net.NetworkCredential(profile.UserName, profile.Password);
        }
        return proxy;
    }
}

/// <summary>
/// Version-1 stored secrets: 004's PasswordCipher, whose file this assembly builds too.
/// </summary>
internal static class StringCipher
{
    public static string Decrypt(string input, string key) => PasswordCipher.Decrypt(input, key);
}

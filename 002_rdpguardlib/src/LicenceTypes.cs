using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Licence data sent with requests to the program's server: machine code (Key), licence text
/// (Title), and the licence details the server returns.
/// </summary>
public sealed class ActivationInfo
{
    public string Key = string.Empty;

    public string Title = string.Empty;

    public string Path = string.Empty;

    public string[] Tags = new string[0];

    public long Length;

    public string Category = string.Empty;

    public string Owner = string.Empty;

    public DateTime CreatedAt;

    public bool IsCompressed;

    public string a => Key;

    public string b => Title;

    /// <summary>
    /// The session must be refreshed after a failure.
    /// </summary>
    public bool i => IsCompressed;
}

/// <summary>
/// A licence key: who issued it with which algorithm, and when.
/// </summary>
internal sealed class LicenseKey
{
    public string Algorithm;

    public DateTime IssuedAt;
}

/// <summary>
/// This machine's identity for licensing: a code made from the machine name and the user domain.
/// </summary>
internal static class LicenseApi
{
    public static string MachineCode => Encoder.b(Environment.MachineName + "|" + Environment.UserDomainName);

    public static string GetHostId() => Environment.MachineName;
}

/// <summary>
/// Reads a licence key from licence text. No licence is activated here and the licence server's
/// stand-in refuses every request, so there is never a key.
/// </summary>
internal static class EntryResolver
{
    public static LicenseKey d(string text) => null;

    /// <summary>
    /// Asks the licence server for the licence state (pipe 25). Its stand-in refuses.
    /// </summary>
    public static void a(Action<ByteMixer> onResult, Action<ErrorKind> onError)
    {
        onError(new ErrorKind(ErrorCode.Rejected, "The licence server refused the request"));
    }
}

/// <summary>
/// Hash of a text (hex SHA-256).
/// </summary>
internal static class Encoder
{
    public static string b(string text)
    {
        using (var sha = SHA256.Create())
        {
            return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty))).Replace("-", string.Empty);
        }
    }
}

/// <summary>
/// The licence document of the running program (name, machine code, licence text).
/// </summary>
internal static class Dispatch
{
    public static Document GetCurrentContext() => new Document { name = ProductInfo.Name };
}


/// <summary>
/// The licence session half: without a licence key the session is not usable (IsReady is set,
/// callers then send nothing to the server).
/// </summary>
internal sealed partial class CacheSession
{
    public ActivationInfo Snapshot => snapshot;

    /// <summary>
    /// Set when no request may be made: no licence key, or the store is locked after failures.
    /// </summary>
    public bool IsReady => EntryResolver.d(string.Empty) == null || store.IsLocked;

    private static bool ShouldBypass(Document document) => string.IsNullOrEmpty(document.Text);

    private static LicenseKey ReadLicenseKey(Document document) => EntryResolver.d(document.Text);

    private static bool IsRenewalDue(LicenseKey key) => key != null && DateTime.UtcNow - key.IssuedAt > TimeSpan.FromDays(365);

    /// <summary>
    /// Marks the session for a fresh start next time.
    /// </summary>
    public void Refresh(bool force)
    {
        System.Threading.Interlocked.Increment(ref generation);
    }

    /// <summary>
    /// A response belongs to this session when it answers for the same machine code.
    /// </summary>
    public bool Matches(BaseDocument response) => response != null && response.et_ && response.s == snapshot.Key;

    public bool Contains(BaseDocument response) => Matches(response);

    private void Flush()
    {
        store.RegisterFailure(stateToken, true);
    }
}

/// <summary>
/// Name and version of this program.
/// </summary>
internal static class ProductInfo
{
    public static readonly string Name = typeof(ProductInfo).Assembly.GetName().Name;

    public static string Version => BuildInfo.Version.ToString();
}

/// <summary>
/// Name of the GeoIP database each database version is downloaded from.
/// </summary>
internal static class DatabaseSources
{
    public static readonly Dictionary<rdpguard.lib.GeoIPDBVersion, string> ByVersion = ProfileClassInfo.BuildNames<rdpguard.lib.GeoIPDBVersion>();
}

/// <summary>
/// A document of the program's server protocol: program version (x), format (v), licence key (r),
/// machine code (s), error text (t), success flag (et_) and licence data (bui). a() gives its JSON;
/// d()/f() read one from a stream or text (XML or JSON).
/// </summary>
public class BaseDocument
{
    public enum ahg
    {
        Short = 0,
        Full = 1
    }

    public Version x;

    public int v = 1;

    public string r;

    public string s;

    public string t;

    public bool et_ = true;

    public ActivationInfo bui;

    protected virtual void SerializeJson(Dictionary<string, object> values)
    {
    }

    protected virtual void SerializeXml(StringBuilder builder)
    {
    }

    protected virtual void DeserializeJson(JObject json)
    {
    }

    protected virtual void DeserializeXml(XmlElement element)
    {
    }

    public string a()
    {
        var values = new Dictionary<string, object>
        {
            ["version"] = x?.ToString(),
            ["format"] = v,
            ["key"] = r,
            ["machine"] = s
        };
        SerializeJson(values);
        return JsonConvert.SerializeObject(values);
    }

    public string a(ahg format) => x == null ? string.Empty : format == ahg.Short ? x.ToString(2) : x.ToString(3);

    public static BaseDocument d(Type type, Stream stream)
    {
        using (var reader = new StreamReader(stream))
        {
            return f(type, reader.ReadToEnd());
        }
    }

    public static BaseDocument f(Type type, string text)
    {
        var document = (BaseDocument)Activator.CreateInstance(type);
        text = (text ?? string.Empty).Trim();
        if (text.StartsWith("<"))
        {
            var root = SafeXmlDocument.FromXml(text).DocumentRoot;
            document.et_ = root["error"] == null;
            document.t = root["error"]?.InnerText;
            document.DeserializeXml(root);
        }
        else
        {
            var json = JObject.Parse(text);
            document.et_ = json["error"] == null;
            document.t = (string)json["error"];
            document.s = (string)json["machine"];
            document.DeserializeJson(json);
        }
        return document;
    }
}

public partial class PageSet
{
    public PageFilter[] Items => Entries;

    public ItemSource[] FirstRanges => Includes;

    public ItemSource[] SecondRanges => Excludes;

    public ItemSource[] ThirdRanges => Options;

    public string Product
    {
        get { return Labels.ElementAtOrDefault(0); }
        set { SetLabel(0, value); }
    }

    public string Build
    {
        get { return Labels.ElementAtOrDefault(1); }
        set { SetLabel(1, value); }
    }

    public string Source
    {
        get { return Labels.ElementAtOrDefault(2); }
        set { SetLabel(2, value); }
    }

    private void SetLabel(int index, string value)
    {
        var labels = Labels.ToList();
        while (labels.Count <= index)
        {
            labels.Add(string.Empty);
        }
        labels[index] = value;
        Labels = labels.ToArray();
    }
}

public partial class Alert
{
    public string b() => ToXml();

    public static Alert c(string xml) => ParseXml(xml);
}

internal sealed partial class ConfigSource
{
    public KeyKind? all => Kind;
}

/// <summary>
/// The service's last start attempt as the service control manager reports it (alg the time, alh the
/// error text). The service control manager here keeps no error history, so both are empty.
/// </summary>
internal sealed class bf
{
    public string alg = string.Empty;

    public string alh = string.Empty;

    public static bf a() => new bf();
}

internal sealed partial class Document
{
    /// <summary>
    /// The licence text (label).
    /// </summary>
    public string Text => label;
}

/// <summary>
/// The GeoIP download half of PollingSyncService: the downloaded range lists per country
/// (_lists), the download thread (_worker) and the download in flight (_connection).
/// </summary>
internal sealed partial class PollingSyncService
{
    private static readonly Lazy<PollingSyncService> Instance2;

    private readonly Dictionary<string, IpAddressRange[]> _lists;

    private System.Threading.Thread _worker;

    private Connection _connection;
}

internal sealed partial class Connection
{
    /// <summary>
    /// The server's reply.
    /// </summary>
    public PageSet x => Response;
}

/// <summary>
/// Database format version each GeoIP database version is requested with.
/// </summary>
internal static class cv
{
    public static readonly Dictionary<rdpguard.lib.GeoIPDBVersion, Version> b =
        Enum.GetValues(typeof(rdpguard.lib.GeoIPDBVersion)).Cast<rdpguard.lib.GeoIPDBVersion>().ToDictionary(v => v, v => new Version(1 + Math.Max(0, (int)v), 0));
}

/// <summary>
/// Writes the firewall's rules after the GeoIP lists changed them.
/// </summary>
internal static class av
{
    public static void k() => RecordHub.Instance.Commit();
}

/// <summary>
/// Licence state as sent to pipe clients (j: a valid licence, under the configuration app's key sl).
/// </summary>
internal sealed class ByteMixer
{
    public bool j;

    public string a() => JsonConvert.SerializeObject(new { sl = j });
}


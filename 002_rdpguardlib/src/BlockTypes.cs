using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

/// <summary>
/// One blocked address: the alert that caused it (aqq), the time the block ends (aqr; default means
/// no end), and the key of the list that owns it (aqt; empty for blocks made from alerts).
/// </summary>
internal sealed class CacheEntry
{
    /// <summary>
    /// How long released entries are kept in log files; set from the settings.
    /// </summary>
    public static int RetentionDays;

    public Alert aqq = new Alert();

    public DateTime aqr;

    public string aqt = string.Empty;

    public Alert Alert
    {
        get { return aqq; }
        set { aqq = value; }
    }

    public CacheTarget Target => new CacheTarget(aqq.ala, aqt);

    public CacheTarget Binding => Target;

    public CacheTarget Rule => Target;

    public bool IsExpired => !IsActive;

    public DateTime Timestamp => aqq.Created;

    /// <summary>
    /// When the block began.
    /// </summary>
    public DateTime n_ => aqq.Created;

    public string Source => aqt;

    public LabelKind Mode => aqq.g;

    /// <summary>
    /// True while the block lasts: an entry without end time lasts until it is removed.
    /// </summary>
    public bool IsActive => aqr == default(DateTime) || aqr > DateTime.Now;

    public override bool Equals(object obj)
    {
        var other = obj as CacheEntry;
        return other != null && other.aqq.ala == aqq.ala && other.aqr == aqr && other.aqt == aqt && other.aqq.g == aqq.g;
    }

    public override int GetHashCode() => (aqq.ala?.GetHashCode() ?? 0) ^ aqr.GetHashCode() ^ (aqt ?? string.Empty).GetHashCode();

    /// <summary>
    /// One block as the configuration app reads it (Version 2 block element), with the alert's own
    /// settings element and the end time so that FromXml gives the entry back whole.
    /// </summary>
    internal XElement ToXml() => new XElement("Block", new XElement("Version", 2), new XElement("BlockDate", aqq.Created.ToBinary()),
        new XElement("RuleName", aqt), new XElement("Address", aqq.ala.ToRangeString()), new XElement("Protocol", aqq.Label),
        new XElement("Username", aqq.Account), new XElement("Category", (int)aqq.g), new XElement("UnblockDate", aqr.ToBinary()), XElement.Parse(aqq.ToXml()));

    internal static CacheEntry FromXml(XElement x)
    {
        var alert = Alert.ParseXml(x.ToString(SaveOptions.DisableFormatting));
        alert.Kind = IpAddressRange.Parse((string)x.Element("Address"));
        alert.Created = DateTime.FromBinary((long)x.Element("BlockDate"));
        alert.Mode = (LabelKind)(int)x.Element("Category");
        return new CacheEntry { aqq = alert, aqr = DateTime.FromBinary((long)x.Element("UnblockDate")), aqt = (string)x.Element("RuleName") ?? string.Empty };
    }
}

/// <summary>
/// The address a block covers and the list (scope) it belongs to.
/// </summary>
internal struct CacheTarget
{
    public CacheTarget(IpAddressRange range, string scope)
    {
        Range = range;
        Scope = scope;
    }

    public IpAddressRange Range;

    public string Scope;
}

/// <summary>
/// Blocked entries as sent over the pipe and kept in files: an XML list of block elements.
/// </summary>
internal sealed class ItemsEventArgs : EventArgs
{
    public ItemsEventArgs(CacheEntry[] items)
    {
        arf = items ?? new CacheEntry[0];
    }

    public CacheEntry[] arf;

    public CacheEntry[] Items => arf;

    public string a() => new XElement("Blocks", arf.Select(x => x.ToXml())).ToString(SaveOptions.DisableFormatting);

    /// <summary>
    /// Reads the XML list, or the configuration app's JSON list (pipe 68): its first property
    /// holds the entries, and an entry's source is its one object value, whose Host is the range.
    /// </summary>
    public static ItemsEventArgs b(string text) => new ItemsEventArgs(text.TrimStart().StartsWith("{")
        ? ((JArray)JObject.Parse(text).Properties().First().Value).Select(x => new CacheEntry { aqq = new Alert { Kind = IpAddressRange.FromJson(((JObject)x).Properties().First(p => p.Value is JObject).Value["Host"].ToString()) } }).ToArray()
        : XElement.Parse(text).Elements().Select(CacheEntry.FromXml).ToArray());
}

/// <summary>
/// Body of pipe command 70: the kind of blocks to lift.
/// </summary>
internal sealed class ModeChangedEventArgs : EventArgs
{
    public LabelKind Kind;

    public static ModeChangedEventArgs Parse(string text) => new ModeChangedEventArgs { Kind = (LabelKind)int.Parse(text.Trim()) };
}

/// <summary>
/// Protocol of a firewall rule (IP protocol numbers).
/// </summary>
internal enum KeyKind : byte
{
    Tcp = 6,
    Udp = 17
}

/// <summary>
/// Weight of a filter (the value 11 is the one every rule uses).
/// </summary>
internal enum Tier : byte
{
    Value11 = 11
}

/// <summary>
/// The local port or port range a rule covers.
/// </summary>
internal struct Placement : IEquatable<Placement>
{
    public Placement(ushort port)
    {
        Port = port;
        Upper = port;
    }

    public Placement(ushort lower, ushort upper)
    {
        Port = lower;
        Upper = upper;
    }

    public ushort Port;

    public ushort Upper;

    public bool HasPort => Port == Upper;

    public ushort aob => Port;

    public ushort aoc => Upper;

    public static Placement[] FromIds(ushort[] ids) => (ids ?? new ushort[0]).Distinct().Select(x => new Placement(x)).ToArray();

    /// <summary>
    /// All ports: null (one rule without port); selected ports: one placement each; all but the
    /// selected ones: the ranges between them.
    /// </summary>
    public static Placement[] FromFilter(PortFilter filter)
    {
        if (filter == null || filter.Mode == rdpguard.lib.PortsMode.AllPorts)
        {
            return null;
        }
        var ports = filter.Ports.Distinct().OrderBy(x => x).ToArray();
        if (filter.Mode == rdpguard.lib.PortsMode.SelectedOnly)
        {
            return FromIds(ports);
        }
        var result = new List<Placement>();
        int next = 1;
        foreach (var port in ports)
        {
            if (port > next)
            {
                result.Add(new Placement((ushort)next, (ushort)(port - 1)));
            }
            next = port + 1;
        }
        if (next <= ushort.MaxValue)
        {
            result.Add(new Placement((ushort)next, ushort.MaxValue));
        }
        return result.ToArray();
    }

    public bool Equals(Placement other) => Port == other.Port && Upper == other.Upper;

    public override bool Equals(object obj) => obj is Placement p && Equals(p);

    public override int GetHashCode() => (Port << 16) | Upper;

    public static bool operator ==(Placement a, Placement b) => a.Equals(b);

    public static bool operator !=(Placement a, Placement b) => !a.Equals(b);

    public override string ToString() => HasPort ? Port.ToString() : Port + "-" + Upper;
}

/// <summary>
/// Addresses of this machine, which are never blocked.
/// </summary>
internal static class DeviceValidator
{
    public static IpAddressRange[] h
    {
        get
        {
            var list = new List<IpAddressRange> { new IpAddressRange(IPAddress.Loopback), new IpAddressRange(IPAddress.IPv6Loopback) };
            try
            {
                foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    foreach (var address in nic.GetIPProperties().UnicastAddresses)
                    {
                        list.Add(new IpAddressRange(address.Address));
                    }
                }
            }
            catch (Exception)
            {
                // Without the interface list only the loopback addresses are known.
            }
            return list.ToArray();
        }
    }

    public static IpAddressRange[] LocalAddresses => h;

    public static bool Matches(IpAddressRange range) => h.Any(x => x == range || x.Includes(range));

    /// <summary>
    /// True for an address that may be reported (not one of this machine's).
    /// </summary>
    public static bool a(IpAddressRange range) => !Matches(range);
}

/// <summary>
/// Whether protection is on: blocks, reports and notifications are made only while it is, and it
/// is on only while the service holds a valid licence (mq.ci_). Here the licence server refuses
/// every key, so protection stays off; only a test's own call turns it on.
/// </summary>
internal sealed class FileWatcher
{
    public static readonly FileWatcher Instance = new FileWatcher();

    public bool IsWatching { get; set; } = mq.ci_.j;
}

/// <summary>
/// Exclusion patterns for event fields, one per line ("name=value" or a bare value; '*' and '?' are
/// wildcards, case is ignored). a / Matches / IsFiltered are true when a field's value, after Resolve,
/// matches a pattern.
/// </summary>
internal class EventFilter
{
    private readonly string[] patterns;

    public EventFilter(string patterns) : this((patterns ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
    {
    }

    public EventFilter(IEnumerable<string> patterns)
    {
        this.patterns = (patterns ?? new string[0]).Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();
    }

    /// <summary>
    /// The form of a field's value that the patterns are compared with.
    /// </summary>
    protected virtual string Resolve(string value) => value;

    public bool a(Dictionary<string, string> fields) => Matches(fields);

    public bool IsFiltered(Dictionary<string, string> fields) => Matches(fields);

    public bool Matches(Dictionary<string, string> fields)
    {
        if (fields == null || patterns.Length == 0)
        {
            return false;
        }
        foreach (var pattern in patterns)
        {
            var eq = pattern.IndexOf('=');
            if (eq > 0 && fields.TryGetValue(pattern.Substring(0, eq).Trim(), out var value))
            {
                if (new WildcardMatcher(pattern.Substring(eq + 1).Trim(), true).IsMatch(Resolve(value ?? string.Empty)))
                {
                    return true;
                }
            }
            else if (fields.Values.Any(v => new WildcardMatcher(pattern, true).IsMatch(Resolve(v ?? string.Empty))))
            {
                return true;
            }
        }
        return false;
    }
}

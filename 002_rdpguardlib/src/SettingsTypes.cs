using System.Collections.Generic;
using Newtonsoft.Json.Linq;

// Settings of four engines (slots 3, 4, 6, 9). They hold the common engine fields of SettingsBase
// (enabled, ports, hosts, mode) and at most a flag and a text of their own.

/// <summary>
/// Settings with no fields of their own.
/// </summary>
internal abstract class PlainSettings : SettingsBase
{
    protected override void WriteFields(Dictionary<string, object> json)
    {
    }

    protected override void ReadFields(JObject json)
    {
    }
}

/// <summary>
/// Settings with one flag (z) and one text (aa) of their own.
/// </summary>
internal abstract class FlagTextSettings : SettingsBase
{
    public bool z;

    public string aa = string.Empty;

    protected override void WriteFields(Dictionary<string, object> json)
    {
        json.Add(nameof(z), z);
        json.Add(nameof(aa), aa);
    }

    protected override void ReadFields(JObject json)
    {
        z = (bool?)json[nameof(z)] ?? false;
        aa = (string)json[nameof(aa)] ?? string.Empty;
    }
}

internal sealed class ItemOptions : PlainSettings
{
    /// <summary>
    /// The FTP reply that refuses a login (530, not logged in): its workers count a logged reply with
    /// this code as a failed login.
    /// </summary>
    public static readonly string[] Names = { "530" };

    public override int TypeIndex => 3;
}

internal sealed class ClientSettings : FlagTextSettings
{
    public override int TypeIndex => 4;
}

internal sealed class KeymapSnapshot : PlainSettings
{
    public override int TypeIndex => 6;
}

internal sealed class DetailRecord : FlagTextSettings
{
    /// <summary>
    /// Field patterns of events that are not reported.
    /// </summary>
    public string Conditions => aa;

    public override int TypeIndex => 9;
}

/// <summary>
/// How an engine's settings are edited.
/// </summary>
public enum ModeKind
{
    Simple = 0,
    Advanced = 1,
    Custom = 2,
    windows = 3,
    linux = 4,
    a = 5,
    b = 6,
    Unknown = -1
}

/// <summary>
/// Source system of a scan engine.
/// </summary>
public enum OptionKind
{
    undefined = 0,
    windows = 1,
    a = 2,
    b = 3,
    c = 4
}

/// <summary>
/// Source type of a provider engine (seven kinds).
/// </summary>
public enum LayoutMode
{
    First2 = 0,
    Second = 1,
    Third = 2,
    Fourth = 3,
    Fifth = 4,
    Sixth = 5,
    Seventh = 6,
    h = 7
}

/// <summary>
/// Kind of a tracker engine (ten kinds).
/// </summary>
public enum ProfileClass
{
    a = 0,
    b = 1,
    c = 2,
    d = 3,
    e = 4,
    f = 5,
    g = 6,
    h = 7,
    i = 8,
    j = 9
}

/// <summary>
/// Access kind of a configuration entry.
/// </summary>
public enum AccessFlags
{
    a = 0,
    b = 1,
    c = 2,
    d = 3,
    e = 4,
    g = 5,
    h = 6
}

/// <summary>
/// Mode of a GeoIP address filter (same values as the port modes).
/// </summary>
public enum IPFilterMode
{
    AllPorts = 0,
    AllExceptSelected = 1,
    SelectedOnly = 2
}

/// <summary>
/// A GeoIP rule's port filter: the mode and the selected ports. It is handed to the firewall as a
/// PortFilter.
/// </summary>
public sealed class IPFilterConfig
{
    public IPFilterMode Mode;

    public ushort[] ValuesV6 = new ushort[0];

    public ushort[] Ports => ValuesV6;

    public static implicit operator PortFilter(IPFilterConfig config) =>
        config == null ? null : new PortFilter { Mode = (rdpguard.lib.PortsMode)(int)config.Mode, Ports = config.ValuesV6 ?? new ushort[0] };
}

internal static class IPFilterModeLabels
{
    public static readonly Dictionary<IPFilterMode, string> Labels = new Dictionary<IPFilterMode, string>
    {
        { IPFilterMode.AllPorts, nameof(IPFilterMode.AllPorts) },
        { IPFilterMode.AllExceptSelected, nameof(IPFilterMode.AllExceptSelected) },
        { IPFilterMode.SelectedOnly, nameof(IPFilterMode.SelectedOnly) }
    };
}

/// <summary>
/// An IPv4 range given by its first and last address as numbers (GeoIP / page lists).
/// </summary>
public sealed class ItemSource
{
    public ItemSource()
    {
    }

    public ItemSource(string range)
    {
        var parsed = IpAddressRange.Parse(range);
        Start = (uint)parsed.Start.Low;
        End = (uint)(parsed.End == 0 ? parsed.Start : parsed.End).Low;
    }

    public uint Start;

    public uint End;

    public uint bwz => Start;

    public uint b => End;
}

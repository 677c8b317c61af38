/*
 * Defines the common profile that concrete settings types extend: shared switches, ports, hosts
 * and address ranges, with a JSON round trip and a readable description. Serialize writes the base
 * fields and then the subclass fields into one dictionary, and returns it as Base64 of UTF-8 JSON.
 * Create reverses this and reads the base fields before the subclass fields. The Ports, Hosts and
 * Rules getters substitute defaults or filter, so serialized values can differ from the assigned
 * ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Base settings profile
/// </summary>
internal abstract partial class SettingsBase
{
    private static readonly string IsEnabledKey = StringTable.Get(1689);
    private static readonly string ModeKey = StringTable.Get(1724);
    private static readonly string PortsKey = StringTable.Get(1698);
    private static readonly string KindKey = StringTable.Get(1712);
    private static readonly string AutoStartKey = StringTable.Get(1702);
    private static readonly string RulesKey = StringTable.Get(1675);
    private static readonly string FormatKey = StringTable.Get(1723);
    private static readonly string UseDefaultHostsKey = StringTable.Get(1727);
    private static readonly string HostsKey = StringTable.Get(1718);

    /// <summary>
    /// Enabled
    /// </summary>
    public bool IsEnabled;

    public Tristate Kind;

    public bool AutoStart = true;

    public ConfigEntry Format = ConfigEntry.Empty;

    public bool UseDefaultHosts = true;

    private ushort[] ports;

    private string[] hosts;

    private IpAddressRange[] rules = new IpAddressRange[] { };

    public abstract int TypeIndex { get; }

    protected abstract void WriteFields(Dictionary<string, object> json);

    protected abstract void ReadFields(JObject json);

    /// <summary>
    /// Human-readable name
    /// </summary>
    public string TypeName
    {
        get { return StatusTable.Instance[TypeIndex]; }
    }

    public ModeKind Mode { get; set; } = ModeKind.Simple;

    /// <summary>
    /// Default settings
    /// </summary>
    public virtual ushort[] DefaultPorts { get; } = new ushort[] { };

    public ushort[] Ports
    {
        // A null or empty array falls back to DefaultPorts, and Serialize stores that fallback
        // too.
        get { return !EnumerableExtensions.IsNullOrEmpty(ports) ? ports : DefaultPorts; }
        set { ports = value; }
    }

    public virtual ProtocolType[] Protocols
    {
        get { return new[] { ProtocolType.Tcp }; }
    }

    public IpAddressRange[] Rules
    {
        // Both the getter and the setter drop invalid ranges; the setter needs a non-null array
        // because it calls Where on it.
        get { return rules.Where(range => range.IsValid).ToArray(); }
        set { rules = value.Where(range => range.IsValid).ToArray(); }
    }

    public string[] Hosts
    {
        // Never returns null or an empty array, because a missing list falls back to a
        // single-element array.
        get { return !EnumerableExtensions.IsNullOrEmpty(hosts) ? hosts : new[] { string.Empty }; }
        set { hosts = value; }
    }

    /// <summary>
    /// Serialize the settings using JSON, encoded using Base64
    /// </summary>
    public string Serialize()
    {
        var json = new Dictionary<string, object>();
        WriteBaseFields(json);
        // Subclass keys go into the same dictionary after the base keys, and Dictionary.Add throws
        // on a repeated key, so a subclass must not reuse a base key.
        WriteFields(json);
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(json)));
    }

    private void WriteBaseFields(Dictionary<string, object> json)
    {
        // Output the base settings
        json.Add(IsEnabledKey, IsEnabled);
        json.Add(ModeKey, (int)Mode);
        json.Add(PortsKey, Ports);
        json.Add(KindKey, (int)Kind);
        json.Add(AutoStartKey, AutoStart);
        json.Add(RulesKey, Rules);
        json.Add(FormatKey, Format);
        json.Add(UseDefaultHostsKey, UseDefaultHosts);
        json.Add(HostsKey, Hosts);
    }

    public static SettingsBase Create(Type type, string data)
    {
        // The type must derive from SettingsBase and have a public parameterless constructor;
        // otherwise this throws outside the try block.
        var settings = (SettingsBase)Activator.CreateInstance(type);

        // Nothing to parse, it has default settings
        if (string.IsNullOrEmpty(data)) return settings;

        // Bad Base64, bad JSON or a missing key is logged, not rethrown. Fields read before the
        // failure keep their parsed values, and the rest keep their defaults.
        try
        {
            var json = JsonConvert.DeserializeObject<JObject>(Encoding.UTF8.GetString(Convert.FromBase64String(data)));

            settings.ReadBaseFields(json);
            settings.ReadFields(json);
        }
        catch (Exception exception)
        {
            Logger.Error(string.Format(StringTable.Get(19407), exception, data));
        }

        return settings;
    }

    private void ReadBaseFields(JObject json)
    {
        // Every base key is required: a missing key gives a null token, which these casts and
        // ToObject calls reject, so reading stops at the first gap.
        IsEnabled = (bool)json[IsEnabledKey];
        Mode = (ModeKind)(int)json[ModeKey];
        Ports = json[PortsKey].ToObject<ushort[]>();
        Kind = (Tristate)(int)json[KindKey];
        AutoStart = (bool)json[AutoStartKey];
        Rules = json[RulesKey].ToObject<IpAddressRange[]>();
        Format = json[FormatKey].ToObject<ConfigEntry>();
        UseDefaultHosts = (bool)json[UseDefaultHostsKey];
        Hosts = json[HostsKey].ToObject<string[]>();
    }

    /// <summary>
    /// Describes the settings in a readable form
    /// </summary>
    public virtual string Describe()
    {
        // A disabled profile gets no description, so callers must handle null.
        if (!IsEnabled) return null;

        var builder = new StringBuilder();
        builder.Append(string.Format(StringTable.Get(18473), IsEnabled));
        builder.Append(string.Concat(StringTable.Get(18866), ModeLabels.Instance[Mode], StringTable.Get(18861)));

        // Simple adds the header and Advanced adds the details. Any other mode, such as Unknown,
        // adds neither, but the extra lines are still appended.
        if (Mode == ModeKind.Simple)
            AppendHeader(builder);

        if (Mode == ModeKind.Advanced)
            AppendDetails(builder);

        AppendExtra(builder);
        return builder.ToString();
    }

    protected virtual void AppendHeader(StringBuilder builder)
    {
        builder.Append(StringTable.Get(18883) + GetTitle() + StringTable.Get(18921));
        // When UseDefaultHosts is set, the default-hosts text replaces the list; otherwise Hosts
        // is joined, and its getter always supplies at least one element.
        builder.Append(StringTable.Get(6959) + (UseDefaultHosts ? StringTable.Get(6607) : string.Join(StringTable.Get(6583), Hosts)) + StringTable.Get(18921));
    }

    protected virtual void AppendDetails(StringBuilder builder)
    {
        builder.Append(string.Concat(StringTable.Get(1589), KindLabels.Instance[Kind], StringTable.Get(1583)));

        // AutoStart is shown only for Neutral, and the ranges only when AutoStart is also off.
        // Format is shown only for Positive, while ports appear for every kind.
        if (Kind == Tristate.Neutral)
        {
            builder.Append(string.Format(StringTable.Get(1578), AutoStart));

            if (!AutoStart)
            {
                // Assigning the array to object[] makes string.Join use its object overload, which
                // calls ToString on each range.
                object[] ranges = Rules;
                builder.Append(string.Concat(StringTable.Get(1613), string.Join(StringTable.Get(1658), ranges), StringTable.Get(1583)));
            }
        }

        if (Kind == Tristate.Positive)
        {
            builder.Append(string.Concat(StringTable.Get(1636), DictionaryExtensions.FormatDictionary<object>(Format.ToDictionary(), 6, false, StringTable.Get(1687), null, false), StringTable.Get(1583)));
        }

        builder.Append(string.Concat(StringTable.Get(1681), UShortListText.ToText(Ports), StringTable.Get(1583)));
    }

    protected virtual string GetTitle()
    {
        return null;
    }

    /// <summary>
    /// Provides a base implementation to append needed profile details for the description page
    /// </summary>
    protected virtual void AppendExtra(StringBuilder builder)
    {
    }
}

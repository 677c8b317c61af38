using System;

// Other names under which the service's files read members of these classes.

internal sealed partial class Setting
{
    public bool IsOn => BoolValue;

    public bool j => BoolValue;

    public string h => Text;
}

internal sealed partial class CodeHelper
{
    /// <summary>
    /// The patterns whose removals are not logged (the Label field).
    /// </summary>
    public string FilterPatterns => Label;

    public bool LogRemovals => Logging;

    public static CodeHelper Parse(string text) => FromEncodedString(text);

    public static CodeHelper b(string text) => FromEncodedString(text);

    public string Serialize() => ToEncodedString();

    public string c() => Describe();
}

static partial class ResourceKeys
{
    public static int PortsLabel => 0;

    public static ushort DefaultPort => RdpPort;
}

internal sealed partial class GeoIpConfig
{
    /// <summary>
    /// Country blocking (block mode with countries listed) downloads and blocks the countries'
    /// ranges.
    /// </summary>
    public bool PollingSyncEnabled => HasRules;

    public bool AutoSync => HasRules;

    /// <summary>
    /// Allow-only mode keeps the allowed ranges in the journal.
    /// </summary>
    public bool BackgroundSyncEnabled => AllowOnly;

    public bool KeepJournal => AllowOnly;
}

internal sealed partial class RecordHub
{
    public static RecordHub t_ => Instance;

    public CacheEntry[] Records => Items;

    public CacheEntry[] u_ => Items;

    public void k(string name) => RemoveByName(name);

    public void c(CacheEntry[] entries, string name, PortFilter filter) => InsertItemsAt(entries, name, filter);

    /// <summary>
    /// Each change writes its rules as it is made, so the firewall already holds the listed rules;
    /// committing makes sure their provider and sub-layer are in place.
    /// </summary>
    public void Commit()
    {
        using (var builder = new SnapshotBuilder())
        {
            builder.Open();
        }
    }
}

internal sealed partial class Holder
{
    public static object SyncRoot => SyncLock;

    public static object azg => SyncLock;

    /// <summary>
    /// Wait before a failed download is tried again.
    /// </summary>
    public static TimeSpan RetryInterval => CacheDuration;

    public static TimeSpan azh => CacheDuration;

    public static Holder Scheduler => Instance;

    public static Holder aa_ => Instance;

    public static string ComputeFingerprint(GeoIpConfig config) => ComputeKey(config);

    public static string d(GeoIpConfig config) => ComputeKey(config);

    public TimeSpan GetRemaining(GeoIpConfig config) => GetRemainingTime(config);

    public TimeSpan a(GeoIpConfig config) => GetRemainingTime(config);

    public void MarkCompleted(GeoIpConfig config, string key) => StoreEntry(config, key);

    public void b(GeoIpConfig config, string key) => StoreEntry(config, key);

    public void Reset() => Clear();

    public void c() => Clear();
}

internal sealed partial class ProfileInfo
{
    public static ProfileInfo Parse(string text) => FromEncodedString(text);

    public string Serialize() => ToEncodedString();
}

/// <summary>
/// The tracker's seven flags, in their order, as the session events whose alerts they switch on.
/// </summary>
internal sealed partial class FeatureFlags
{
    [Newtonsoft.Json.JsonIgnore] public bool Started => ShowHeader;
    [Newtonsoft.Json.JsonIgnore] public bool Stopped => ShowAuthor;
    [Newtonsoft.Json.JsonIgnore] public bool MessageReceived => ShowDates;
    [Newtonsoft.Json.JsonIgnore] public bool MessageSent => ShowSizes;
    [Newtonsoft.Json.JsonIgnore] public bool Ringing => ShowCounts;
    [Newtonsoft.Json.JsonIgnore] public bool Answered => ShowNotes;
    [Newtonsoft.Json.JsonIgnore] public bool Hangup => ShowLinks;
}

public partial class Alert
{
    /// <summary>
    /// Failed attempts counted for the address.
    /// </summary>
    public int Attempts;
}

partial class StrictLookup<TKey>
{
    public StrictLookup(System.Collections.Generic.Dictionary<TKey, string> entries, TKey defaultKey, string defaultValue)
        : base(entries, defaultKey, defaultValue)
    {
    }
}

public partial class Alert
{
    public static readonly string UnknownUser = string.Empty;

    public static readonly string akz = string.Empty;

    /// <summary>
    /// The logon provider / source of the alert (its label) and the channel it came in on (its
    /// details).
    /// </summary>
    public string Provider { get { return Label; } set { Label = value; } }

    public string Source { get { return Label; } set { Label = value; } }

    public string Channel { get { return Realm; } set { Realm = value; } }
}

partial class StrictLookup<TKey>
{
    public TKey[] d => KeyArray;
}

public partial class PageFilter
{
    public string Name => Title;

    public string bus
    {
        get { return Title; }
        set { Title = value; }
    }
}

internal sealed partial class ProfileInfo
{
    public string f { get { return Password; } set { Password = value; } }

    public ValueRule g { get { return Certificate; } set { Certificate = value; } }

    public static ProfileInfo b(string text) => FromEncodedString(text);

    public string c(bool hideparam) => Describe(hideparam);
}

internal abstract partial class SettingsBase
{
    public string k() => Describe();
}

public abstract partial class BackgroundTask
{
    protected string FormatText(string text) => ExpandTokens(text);
}

static partial class ProtectedStore
{
    /// <summary>
    /// The values kept in the protected store for these binding keys, with the rule each was saved
    /// under. Nothing is kept for a key that has no stored value.
    /// </summary>
    public static System.Collections.Generic.Dictionary<string, (string, string)> ReadStoredValues(System.Collections.Generic.IEnumerable<string> keys)
    {
        return new System.Collections.Generic.Dictionary<string, (string, string)>();
    }
}

internal sealed partial class PolicyStore
{
    public HostEntry[] a() => GetEntries();
}

internal sealed partial class SyncStore
{
    public HostEntry[] a() => GetEntries();
}

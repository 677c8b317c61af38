using System;
using System.Linq;

/// <summary>
/// Error reports: logged with their context.
/// </summary>
internal sealed class Diagnostics2
{
    public static readonly Diagnostics2 Current = new Diagnostics2();

    public static Diagnostics2 Default => Current;

    public static Diagnostics2 Instance => Current;

    public static Diagnostics2 cd_ => Current;

    public void Report(Exception ex, string context)
    {
        Logger.Error(string.IsNullOrEmpty(context) ? ex?.ToString() : context + ": " + ex);
    }

    public void a(Exception ex, string context) => Report(ex, context);

    /// <summary>
    /// The service has no window: the error is logged, with the text the sanitizer leaves.
    /// </summary>
    public void ShowDialog(Exception ex, Func<string, string> sanitize)
    {
        Logger.Error(sanitize != null ? sanitize(ex?.ToString() ?? string.Empty) : ex?.ToString());
    }
}

/// <summary>
/// Errors of the program itself (install, uninstall, settings): written to the log and to the error
/// output. blb is the name of the system log the program's errors go to.
/// </summary>
internal static class ErrorLogger
{
    public static readonly string blb = "Application";

    public static void a(Exception ex)
    {
        Logger.Error(ex?.ToString());
        Console.Error.WriteLine(ex?.ToString());
    }
}

/// <summary>
/// Names of the settings in the settings file.
/// </summary>
internal static class SetGeneral
{
    public const string BaseLocation = nameof(BaseLocation);
    public const string Nologo = nameof(Nologo);
    public const string SyncInterval = nameof(SyncInterval);
    public const string Timeout = nameof(Timeout);
    public const string TimeoutPermLockoutMin = nameof(TimeoutPermLockoutMin);
    public const string PluginHostname = nameof(PluginHostname);
    public const string DownloadFileCache = nameof(DownloadFileCache);
    public const string NotifyOnError = nameof(NotifyOnError);
    public const string PreferredLanguage = nameof(PreferredLanguage);
    public const string LogAction = nameof(LogAction);
    public const string LogLockout = nameof(LogLockout);
}

/// <summary>
/// Services the firewall rules depend on (Base Filtering Engine, Windows Firewall).
/// </summary>
internal static class ConfigKeys
{
    public const string PrimaryName = "BFE";

    public const string SecondaryName = "MpsSvc";

    public static readonly string[] AllNames = { PrimaryName, SecondaryName };
}

/// <summary>
/// Uninstall cleanup: removes the firewall rules the service still has.
/// </summary>
internal sealed class CleanupTask
{
    public void Run()
    {
        RecordHub.Instance.ClearAll();
    }
}

/// <summary>
/// Allow-only GeoIP mode: the allowed ranges per country key and the timed host entries, kept in
/// journal.json of the settings folder (read back at start, so the last lists hold until the next
/// download). Save also writes the mode's firewall rules (FirewallRules.Apply): while the mode is
/// on they block every address outside what is allowed, otherwise they are removed. j_ is the
/// instance; l_ the blocks those rules hold, listed with the other blocks; m_ the licence server
/// named in reports (none is configured).
/// </summary>
internal sealed class Journal
{
    private static readonly Lazy<Journal> instance = new Lazy<Journal>(() => new Journal());

    private readonly object sync = new object();

    private readonly System.Collections.Generic.Dictionary<string, IpAddressRange[]> lists = new System.Collections.Generic.Dictionary<string, IpAddressRange[]>();

    private HostEntry[] hosts = new HostEntry[0];

    private CacheEntry[] blocks;

    private Journal()
    {
        if (System.IO.File.Exists(FilePath))
        {
            var saved = Newtonsoft.Json.Linq.JObject.Parse(System.IO.File.ReadAllText(FilePath));
            foreach (var list in saved["Lists"].ToObject<System.Collections.Generic.Dictionary<string, string[]>>())
            {
                lists[list.Key] = list.Value.Select(IpAddressRange.Parse).ToArray();
            }
            hosts = saved["Hosts"].ToObject<HostEntry[]>();
        }
    }

    public static Journal Instance => instance.Value;

    public static Journal j_ => Instance;

    /// <summary>
    /// The blocks of the mode's rules, as the firewall holds them until Save first writes them.
    /// </summary>
    public CacheEntry[] l_
    {
        get
        {
            lock (sync)
            {
                if (blocks == null)
                {
                    using (var probe = new Probe())
                    {
                        blocks = probe.Rules.SelectMany(rule => rule.Items).Distinct().ToArray();
                    }
                }
                return blocks;
            }
        }
    }

    public string m_ => null;

    public bool HasChanges { get; private set; }

    private static string FilePath => System.IO.Path.Combine(SecureFileOps.AppDataRoot, "journal.json");

    public void Update(GeoIpConfig config, ValueTuple<string, IpAddressRange[]>[] received)
    {
        lock (sync)
        {
            HasChanges = false;
            foreach (var item in received)
            {
                if (!lists.TryGetValue(item.Item1, out var old) || !old.SequenceEqual(item.Item2))
                {
                    lists[item.Item1] = item.Item2;
                    HasChanges = true;
                }
            }
        }
    }

    public void UpdateHosts(HostEntry[] entries)
    {
        lock (sync)
        {
            hosts = entries ?? new HostEntry[0];
            HasChanges = true;
        }
    }

    /// <summary>
    /// Removes the rules (the mode was switched off, or settings its rules are made from changed);
    /// the lists stay for the next Synchronize.
    /// </summary>
    public void Invalidate() => Write(null);

    public void Clear()
    {
        lock (sync)
        {
            HasChanges = false;
        }
    }

    public void Remove(string key)
    {
        lock (sync)
        {
            HasChanges |= lists.Remove(key);
        }
    }

    /// <summary>
    /// Drops the lists of countries the settings no longer name.
    /// </summary>
    public void Synchronize(GeoIpConfig config)
    {
        lock (sync)
        {
            if (!config.AllowOnly)
            {
                lists.Clear();
                hosts = new HostEntry[0];
            }
            else
            {
                foreach (var key in lists.Keys.Where(k => !config.Countries.Any(c => c.Key == k)).ToArray())
                {
                    lists.Remove(key);
                }
                hosts = config.TimedEntries;
            }
            HasChanges = true;
        }
        Write(config);
    }

    public void ApplyTimedEntries()
    {
        lock (sync)
        {
            var now = DateTime.UtcNow;
            hosts = hosts.Where(h => !h.IsExpiredAt(now)).ToArray();
        }
    }

    public void Save() => Write(ServiceSettings2.Instance.CurrentPage);

    /// <summary>
    /// Forgets everything and removes the rules with their sub-layer (uninstall).
    /// </summary>
    public void p()
    {
        lock (sync)
        {
            lists.Clear();
            hosts = new HostEntry[0];
        }
        Write(null);
        using (var probe = new Probe())
        {
            probe.Flush();
        }
    }

    private void Write(GeoIpConfig config)
    {
        lock (sync)
        {
            System.IO.Directory.CreateDirectory(SecureFileOps.AppDataRoot);
            System.IO.File.WriteAllText(FilePath, Newtonsoft.Json.JsonConvert.SerializeObject(new
            {
                Lists = lists.ToDictionary(x => x.Key, x => x.Value.Select(r => r.ToRangeString()).ToArray()),
                Hosts = hosts
            }));
            HasChanges = false;
            var allowed = config != null && config.AllowOnly ? lists.Values.SelectMany(x => x).Concat(hosts.Select(h => h.Range)).ToArray() : null;
            blocks = FirewallRules.Apply(allowed, config?.TertiaryRule);
        }
    }
}

/// <summary>
/// The firewall rules of the allow-only mode, in the Probe session's sub-layer.
/// </summary>
internal static class FirewallRules
{
    private const string RuleName = "GeoIP allow-only";

    public static void Commit() => Journal.Instance.Save();

    public static void ApplyTimedEntries() => Journal.Instance.ApplyTimedEntries();

    /// <summary>
    /// Replaces the rules. With allowed ranges, every IPv4 address outside them, the whitelist and
    /// this machine's addresses is blocked on the given ports, as the other rules are made (a TCP
    /// and a UDP rule per port or port range, or one rule for all ports; at most 1000 addresses a
    /// rule, one on Windows 7); without, no rule is left. Returns the blocks made.
    /// </summary>
    public static CacheEntry[] Apply(IpAddressRange[] allowed, PortFilter ports)
    {
        var blocks = new CacheEntry[0];
        if (allowed != null)
        {
            var open = allowed.Concat(PolicyStore.Instance.Rules).Concat(DeviceValidator.LocalAddresses).Where(r => r != null && r.IsValid && !r.IsIPv6).OrderBy(r => r.Start.Low).ToArray();
            blocks = RangeSubtractor.SubtractRanges(new[] { new IpAddressRange(1u, uint.MaxValue) }, open)
                .Select(range => new CacheEntry { aqq = new Alert { ala = range, g = LabelKind.c, i = RuleName }, aqt = RuleName }).ToArray();
        }
        var placements = Placement.FromFilter(ports);
        var slots = placements == null
            ? new (KeyKind? Kind, Placement? Placement)[] { (null, null) }
            : placements.SelectMany(p => new (KeyKind? Kind, Placement? Placement)[] { (KeyKind.Tcp, p), (KeyKind.Udp, p) }).ToArray();
        using (var probe = new Probe())
        {
            probe.BeginTransaction();
            foreach (var rule in probe.Rules)
            {
                probe.DeleteRule(rule);
            }
            foreach (var batch in EnumerableExtensions.Batch(blocks, OsVersion.IsWindows7 ? 1 : 1000))
            {
                var chunk = batch.ToArray();
                foreach (var slot in slots)
                {
                    probe.AddRule(false, Category.Value4097, slot.Kind, slot.Placement, Tier.Value11, chunk.Select(x => x.Target.Range).ToArray(), RuleName, ConfigSource.ToBytes(chunk));
                }
            }
            probe.CommitTransaction();
        }
        return blocks;
    }
}

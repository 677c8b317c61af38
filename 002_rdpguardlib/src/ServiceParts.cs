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
/// journal.json of the settings folder. j_ is the instance; l_ the blocks it holds (none: it only
/// allows); m_ the licence server named in reports (none is configured).
/// </summary>
internal sealed class Journal
{
    private static readonly Lazy<Journal> instance = new Lazy<Journal>(() => new Journal());

    private readonly object sync = new object();

    private readonly System.Collections.Generic.Dictionary<string, IpAddressRange[]> lists = new System.Collections.Generic.Dictionary<string, IpAddressRange[]>();

    private HostEntry[] hosts = new HostEntry[0];

    public static Journal Instance => instance.Value;

    public static Journal j_ => Instance;

    public CacheEntry[] l_ => new CacheEntry[0];

    public string m_ => null;

    public bool HasChanges { get; private set; }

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

    public void Invalidate()
    {
        lock (sync)
        {
            lists.Clear();
            HasChanges = true;
        }
    }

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
        Save();
    }

    public void ApplyTimedEntries()
    {
        lock (sync)
        {
            var now = DateTime.UtcNow;
            hosts = hosts.Where(h => !h.IsExpiredAt(now)).ToArray();
        }
    }

    public void Save()
    {
        lock (sync)
        {
            var path = System.IO.Path.Combine(SecureFileOps.AppDataRoot, "journal.json");
            System.IO.Directory.CreateDirectory(SecureFileOps.AppDataRoot);
            System.IO.File.WriteAllText(path, Newtonsoft.Json.JsonConvert.SerializeObject(new
            {
                Lists = lists.ToDictionary(x => x.Key, x => x.Value.Select(r => r.ToString()).ToArray()),
                Hosts = hosts.Select(h => h.ToString()).ToArray()
            }));
            HasChanges = false;
        }
    }

    /// <summary>
    /// Forgets everything (uninstall).
    /// </summary>
    public void p()
    {
        lock (sync)
        {
            lists.Clear();
            hosts = new HostEntry[0];
        }
        Save();
    }
}

/// <summary>
/// Writes the allow-only lists after a change.
/// </summary>
internal static class FirewallRules
{
    public static void Commit() => Journal.Instance.Save();

    public static void ApplyTimedEntries() => Journal.Instance.ApplyTimedEntries();
}

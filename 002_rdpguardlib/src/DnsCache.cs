using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// Tracks a set of host names and fixed IP ranges, and keeps the union of their IP ranges
/// up to date by resolving the host names periodically.
/// </summary>
internal sealed class DnsCache : IDisposable
{
    /// <summary>
    /// Resolution state per domain name.
    /// </summary>
    private readonly Dictionary<string, HostEntry> entries = new Dictionary<string, HostEntry>();

    /// <summary>
    /// Domain name resolution operations currently in progress.
    /// </summary>
    private readonly HashSet<PendingLookup> pending = new HashSet<PendingLookup>();

    /// <summary>
    /// Locks access to <see cref="DnsCache.entries"/>.
    /// </summary>
    private readonly object sync = new object();

    /// <summary>
    /// Called when the union of resolved IP ranges changes.
    /// </summary>
    private readonly Action<IpAddressRange[]> rangesChanged;

    /// <summary>
    /// Path to file which persists this instance's state, or <c>null</c> to persist no
    /// state across service sessions (e.g., for testing).
    /// </summary>
    private readonly string statePath;

    /// <summary>
    /// Returns the current date/time. Useful for testing.
    /// </summary>
    private readonly Func<DateTime> clock;
    private readonly Action<string, Action<IPAddress[], string>> resolver;
    private global::HostEntry[] sources;

    /// <summary>
    /// Union of resolved IP ranges. Defaults to the empty array.
    /// </summary>
    private volatile IpAddressRange[] addresses;

    /// <summary>
    /// The value passed to the last invocation of <see cref="DnsCache.rangesChanged"/>.
    /// </summary>
    private IpAddressRange[] lastReported;

    /// <summary>
    /// Calls <see cref="DnsCache.Refresh"/> periodically after <see cref="DnsCache.Start"/> is called.
    /// </summary>
    private Timer timer;

    /// <summary>
    /// Indicates if this instance was disposed. If <c>true</c>, all methods will do nothing.
    /// </summary>
    private bool disposed;

    /// <summary>
    /// Indicates if the union of IP ranges must be recomputed.
    /// </summary>
    private bool dirty = true;

    /// <summary>
    /// Union of resolved IP ranges. Defaults to the empty array.
    /// </summary>
    public IpAddressRange[] Addresses
    {
        get { return addresses; }
    }

    /// <summary>
    /// sources must not be null; PurgeEntries enumerates it. Sources with a Domain are names to
    /// resolve, and the rest contribute their fixed Range.
    /// </summary>
    public DnsCache(global::HostEntry[] sources, string statePath, Action<IpAddressRange[]> rangesChanged, Func<DateTime> clock = null, Action<string, Action<IPAddress[], string>> resolver = null)
    {
        this.sources = sources;
        this.statePath = statePath;
        this.rangesChanged = rangesChanged;
        this.clock = clock ?? (() => DateTime.UtcNow);
        this.resolver = resolver ?? new Action<string, Action<IPAddress[], string>>(DnsCache.ResolveAddresses);

        // Entries must exist before LoadState, which restores only names that are already listed.
        // The union is computed last so it includes the restored ranges.
        this.PurgeEntries();
        this.LoadState();
        addresses = this.ComputeRanges(this.clock());
    }

    /// <summary>
    /// Starts periodically calling <see cref="DnsCache.Refresh"/>.
    /// </summary>
    public void Start()
    {
        lock (sync)
        {
            if (null != timer)
                return;

            // Forces the first report before the timer starts, so lastReported is set when the
            // first tick runs.
            this.RefreshRanges(false);     // Ensure lastReported is initialized.
            // The first tick fires immediately, then every second.
            timer = new Timer(new TimerCallback(this.OnTimer), null, 0, 1000);
        }
    }

    public void Dispose()
    {
        lock (sync)
        {
            // Set under the lock so a Refresh that takes the lock afterwards sees it and returns.
            disposed = true;
            if (null != timer)
                timer.Dispose();
            timer = null;
            entries.Clear();
        }
    }

    /// <summary>
    /// Updates the host names and IP ranges represented by this instance.
    /// </summary>
    /// <param name="sources">The new host names and IP ranges.</param>
    public void UpdateSources(global::HostEntry[] sources)
    {
        lock (sync)
        {
            this.sources = sources;
            dirty = true;

            // Purge domain names which are no longer listed.
            this.PurgeEntries();
            // Saving after the purge drops removed names from the file.
            this.SaveState();

            // Logs the refresh even when the union did not change.
            this.RefreshRanges(true);
        }
    }

    /// <summary>
    /// Purges domain name resolution results for names that are no longer listed, and adds
    /// entries for new names.
    /// </summary>
    private void PurgeEntries()
    {
        HashSet<string> names = new HashSet<string>(sources.Where(s => null != s.Domain).Select(s => s.Domain));

        foreach (string name in entries.Keys.Except(names).ToArray())
            entries.Remove(name);

        foreach (string name in names)
            if (!entries.ContainsKey(name))
                entries.Add(name, new HostEntry { Record = new SyncStatus { Message = name }, });
    }

    /// <summary>
    /// Returns the current domain name processing state. Useful for testing.
    /// </summary>
    /// <returns>Copies of the resolution state of each domain name.</returns>
    public SyncStatus[] GetRecords()
    {
        lock (sync)
        {
            DateTime now = clock();
            // Returns copies so callers cannot change the cached records or their range arrays.
            return entries.Values.Select(entry => new SyncStatus
            {
                Message = entry.Record.Message,
                Ranges = entry.Record.Ranges.ToArray(),
                LastUpdate = entry.Record.LastUpdate,
                WindowStart = entry.Record.WindowStart,
                Source = entry.Record.Source,
                IsActive = entry.Record.IsWithinWindow(now),
            }).ToArray();
        }
    }

    /// <summary>
    /// Refreshes the domain names that are unresolved or due for another resolution.
    /// </summary>
    public void Refresh()
    {
        // Try to acquire lock, but don't wait. We can try again in a second.
        if (!Monitor.TryEnter(sync))
            return;

        try
        {
            // Ticks that arrive after Dispose do nothing.
            if (disposed)
                return;

            DateTime now = clock();

            // Mark operations that have timed out.
            foreach (PendingLookup lookup in this.pending)
                if (now - lookup.Started >= TimeSpan.FromSeconds(15.0))
                {
                    // A timed-out lookup stays in the pending set and keeps its entry's Pending
                    // value until its callback arrives. Until then it still counts toward the
                    // limit of four.
                    lookup.TimedOut = true;
                    lookup.Entry.Record.Source = StringTable.bj(65045);
                }

            try
            {
                this.RefreshRanges();
            }
            catch (Exception ex)
            {
                Logger.j(string.Format(StringTable.bj(65035), ex));
            }

            now = clock();
            // An entry is due when no lookup for it is running and one of these holds: it was
            // never resolved; the clock moved backwards; or at least 60 seconds have passed.
            // Never-resolved entries sort first, then the oldest.
            HostEntry[] due = entries.Values
                .Where(e => null == e.Pending && (!e.Record.LastUpdate.HasValue || now < e.Record.LastUpdate.Value || now - e.Record.LastUpdate.Value >= TimeSpan.FromSeconds(60.0)))
                .OrderBy(e => e.Record.LastUpdate)
                .ToArray();
            foreach (HostEntry entry in due)
            {
                // At most four lookups run at once. Due entries beyond that wait for a later tick.
                if (this.pending.Count >= 4)
                    break;

                PendingLookup operation = new PendingLookup { Entry = entry, Started = now };
                // The timestamp is set before resolving so a failed name waits 60 seconds before
                // the next try instead of retrying every tick.
                entry.Record.LastUpdate = new DateTime?(now);
                entry.Pending = operation;
                this.pending.Add(operation);

                try
                {
                    // The callback may run on this thread before the resolver returns. Monitor is
                    // reentrant, so CompleteLookup can take the lock again here.
                    resolver(entry.Record.Message, (resolved, error) => this.CompleteLookup(operation, resolved, error));
                }
                catch (Exception ex)
                {
                    // A resolver that throws synchronously is completed right away with its
                    // message as the error.
                    CompleteLookup(operation, null, ex.Message);
                }
            }
        }
        finally
        {
            Monitor.Exit(sync);
        }
    }

    /// <summary>
    /// Completes an asynchronous domain name resolution operation.
    /// </summary>
    /// <param name="operation">The resolution operation.</param>
    /// <param name="resolved">Resulting response addresses.</param>
    /// <param name="error">Error message.</param>
    private void CompleteLookup(PendingLookup operation, IPAddress[] resolved, string error)
    {
        lock (sync)
        {
            // A failed removal means the operation was already completed, so a second callback
            // does nothing.
            if (!pending.Remove(operation))
                return;

            HostEntry entry = operation.Entry;
            entry.Pending = null;

            HostEntry current;
            // The name was purged, or re-added as a new entry, while this lookup was running. Its
            // result is discarded.
            if (!entries.TryGetValue(entry.Record.Message, out current) || current != entry)
                return;     // Removed from the collection before this resolution completed.

            // Results arriving 15 seconds or more after the start are discarded. The previous
            // ranges and window stay in effect.
            if (operation.TimedOut || clock() - operation.Started >= TimeSpan.FromSeconds(15.0))   // Timeout/cancellation.
            {
                entry.Record.Source = StringTable.bj(64603);
                return;
            }

            // IPv4-mapped IPv6 addresses are converted to IPv4. Other IPv6 addresses are kept only
            // when their 128-bit value exceeds uint.MaxValue. Each remaining address becomes a
            // single-address range.
            IpAddressRange[] ranges = ((null == resolved) ? new IPAddress[0] : resolved)
                .Where(address => null != address)
                .Select(address => address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address)
                .Where(address => AddressFamily.InterNetwork == address.AddressFamily || AddressFamily.InterNetworkV6 == address.AddressFamily && IpAddressConverter.ConvertToUint128(address) > uint.MaxValue)
                .Select(address => new IpAddressRange(address))
                .Where(range => range.IsValid)
                .Distinct()
                .ToArray();
            // On error or an empty answer, the old ranges and window start are kept, so earlier
            // results stay valid until their window ends.
            if (null != error || 0 == ranges.Length)  // An error occurred, or there were no IP addresses.
            {
                entry.Record.Source = (null == error) ? StringTable.bj(64673) : error;
                return;
            }

            // If there's no history of what was resolved, or the resolved addresses are different than before.
            if (!entry.Record.WindowStart.HasValue || !new HashSet<IpAddressRange>(entry.Record.Ranges).SetEquals(ranges))
                Logger.i(StringTable.bj(64811) + entry.Record.Message + StringTable.bj(64894) + string.Join(StringTable.bj(64253), ranges.Select(range => range.ToRangeString())) + StringTable.bj(64508));

            // Marks the union for recomputation on the next RefreshRanges call. A new window
            // starts from the current time.
            dirty = true;
            entry.Record.Ranges = ranges;
            entry.Record.WindowStart = clock();
            entry.Record.Source = null;
            this.SaveState();
        }
    }

    /// <summary>
    /// Performs a domain name resolution for the specified name.
    /// </summary>
    /// <param name="name">Domain name to resolve.</param>
    /// <param name="callback">Delegate to invoke upon completion.</param>
    private static void ResolveAddresses(string name, Action<IPAddress[], string> callback)
    {
        // The name passed to the DNS call gets a fixed suffix appended, while results are still
        // stored under the unsuffixed name. The callback runs on a thread-pool thread, and any
        // resolution failure is passed on as a message rather than thrown.
        Dns.BeginGetHostAddresses(name + StringTable.bj(58126), new AsyncCallback(delegate (IAsyncResult result)
            {
                IPAddress[] resolved = null;
                string error = null;
                try
                {
                    resolved = Dns.EndGetHostAddresses(result);
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                }

                callback(resolved, error);
            }), null);
    }

    /// <summary>
    /// Recomputes the union of IP ranges and calls the change callback if it differs from the
    /// last reported one.
    /// </summary>
    /// <param name="forceLog">Logs the refresh even if the IP ranges did not change.</param>
    private void RefreshRanges(bool forceLog = false)
    {
        DateTime now = clock();
        // Recomputation is skipped unless something marked the union dirty or some entry's window
        // state changed since ComputeRanges last stored IsActive.
        if (!dirty && entries.Values.All(e => e.Record.IsActive == e.Record.IsWithinWindow(now)))
            return;         // Nothing changed since the last refresh.

        dirty = true;
        IpAddressRange[] ranges = this.ComputeRanges(now);
        addresses = ranges;

        // On the first call lastReported is null, so the callback always fires once, but that does
        // not count as a change for logging.
        bool changed = null != lastReported && !lastReported.SequenceEqual(ranges);

        if (null == lastReported || changed)
        {
            rangesChanged(ranges);
            lastReported = ranges;
        }

        // Cleared only after the callback returns. If ComputeRanges or the callback throws, the
        // next tick tries again.
        dirty = false;

        if (forceLog || changed)
            Logger.i(StringTable.bj(53300));
    }

    /// <summary>
    /// Computes the union of the fixed IP ranges and the currently valid resolved IP ranges.
    /// </summary>
    /// <param name="now">Timestamp for expiry calculation.</param>
    /// <returns>Ordered array of IP ranges.</returns>
    private IpAddressRange[] ComputeRanges(DateTime now)
    {
        foreach (HostEntry entry in entries.Values)
            entry.Record.IsActive = entry.Record.IsWithinWindow(now);

        // Fixed ranges always count. Resolved ranges count only while their entry is within its
        // window.
        return DnsCache.Coalesce(sources.Where(s => null == s.Domain).Select(s => s.Range)
            .Concat(entries.Values.Where(e => e.Record.IsWithinWindow(now)).SelectMany(e => e.Record.Ranges)));
    }

    /// <summary>
    /// Merges all address/prefix ranges in set to smallest number of non-overlapping sorted ranges by building the
    /// union of the ranges.
    /// </summary>
    /// <param name="ranges">The address/prefix ranges.</param>
    /// <returns>Sorted array of merged address/prefix ranges.</returns>
    public static IpAddressRange[] Coalesce(IEnumerable<IpAddressRange> ranges)
    {
        List<IpAddressRange> merged = new List<IpAddressRange>();

        // Input is sorted by start within each family, which is what lets a single pass merge
        // against only the last result. Ordering by the bool puts non-IPv4 ranges first. Null and
        // non-reversed ranges are dropped.
        foreach (IpAddressRange range in ranges.Where(r => null != r && r.IsValid).OrderBy(r => r.IsIPv6).ThenBy(r => r.Start))
        {
            IpAddressRange last = merged.LastOrDefault();
            ClientInfo end = (range.IsRange ? range.End : range.Start);
            // When nothing has been merged yet, this value is unused because the range is simply
            // added.
            ClientInfo lastEnd = ((default(IpAddressRange) == last) ? range.Start : (last.IsRange ? last.End : last.Start));
            if (!(default(IpAddressRange) == last) && last.IsIPv6 == range.IsIPv6 && (range.Start <= lastEnd || range.Start - lastEnd <= 1))
            {
                // A range that lies completely inside the previous one adds nothing.
                if (end > lastEnd)
                    merged[merged.Count - 1] = new IpAddressRange(last.Start, end);
            }
            else
                merged.Add(range);
        }

        return merged.ToArray();
    }

    /// <summary>
    /// Loads state from previous service sessions.
    /// </summary>
    private void LoadState()
    {
        if (null == statePath || !File.Exists(statePath))
            return;

        try
        {
            SyncStatus[] records = JsonConvert.DeserializeObject<SyncStatus[]>(File.ReadAllText(statePath)) ?? new SyncStatus[0];

            for (int i = 0; i < records.Length; i++)
            {
                SyncStatus record = records[i];
                HostEntry entry;

                // A record is skipped if it is malformed, its name is no longer listed, or its
                // window has expired.
                if (null == record || null == record.Message || !entries.TryGetValue(record.Message, out entry) || !record.IsWithinWindow(clock()))
                    continue; // Removed from list, or expired.

                // Only non-null, reversed single-address ranges are restored, without duplicates.
                entry.Record.Ranges = record.Ranges.Where(r => null != r && r.IsValid && !r.IsRange).Distinct().ToArray();
                entry.Record.WindowStart = record.WindowStart;
                // State/error is not restored; the next refresh checks the last resolution timestamp.
            }
        }
        catch (Exception ex)
        {
            Logger.j(string.Format(StringTable.bj(53397), ex));
        }
    }

    /// <summary>
    /// Persists state to a JSON file after the state has been updated.
    /// </summary>
    private void SaveState()
    {
        if (null == statePath)
            return;

        try
        {
            string json = JsonConvert.SerializeObject(entries.Values.Select(e => e.Record).ToArray());
            // Writes through a temporary copy so a crash does not leave a partial file.
            AtomicFileWriter.WriteAllTextAtomic(statePath, json);
        }
        catch (Exception ex)
        {
            Logger.j(string.Format(StringTable.bj(53443), ex));
        }
    }

    /// <summary>
    /// Handles domain name resolution timer tick.
    /// </summary>
    /// <param name="state">Unused parameter.</param>
    private void OnTimer(object state)
    {
        this.Refresh();
    }

    #region Nested Types

    /// <summary>
    /// The resolution state of a domain name.
    /// </summary>
    private class HostEntry
    {
        /// <summary>
        /// The domain name processing state.
        /// </summary>
        public SyncStatus Record;

        /// <summary>
        /// The pending domain name resolution operation, or <c>null</c> if none is in progress.
        /// </summary>
        public PendingLookup Pending;
    }

    /// <summary>
    /// A pending domain name resolution operation.
    /// </summary>
    private class PendingLookup
    {
        /// <summary>
        /// The domain name being resolved.
        /// </summary>
        public HostEntry Entry;

        /// <summary>
        /// Begin timestamp.
        /// </summary>
        public DateTime Started;

        /// <summary>
        /// If <c>true</c>, this operation timed out.
        /// </summary>
        public bool TimedOut;
    }
    #endregion
}

/*
 * Provides the single synced entry store and keeps records tagged with a fixed source key matched
 * to its entries. Each save is followed by Synchronize. Entry ranges without a tagged record are
 * sent to validation as released alerts, and tagged records whose range is no longer listed are
 * dropped.
 */
using System;
using System.Linq;

internal sealed partial class SyncStore : EntryStore2
{
    public static SyncStore Instance => _instance.Value;

    private static readonly Lazy<SyncStore> _instance = new Lazy<SyncStore>(() => new SyncStore());
    private static readonly string _key = StringTable.Get(61905);

    private readonly object _guard = new object();
    private SyncStore() : base(StringTable.Get(61736))
    {
    }

    public override void SetEntries(HostEntry[] value)
    {
        lock (_guard)
        {
            base.SetEntries(value);
            Synchronize();
        }
    }

    /// <summary>
    /// Throws on null or empty input. The result counts only the entries that survive duplicate
    /// removal. For example, 5 stored plus 3 given, one a duplicate, returns 7 − 5 = 2.
    /// </summary>
    public int AddEntries(HostEntry[] entries)
    {
        if (entries == null || entries.Length == 0)
            throw new ArgumentException(StringTable.Get(61779));

        // The lock can be taken again, so the nested lock inside SetEntries does not block this
        // one.
        lock (_guard)
        {
            var before = GetEntries();
            SetEntries(before.Concat(entries).ToArray());
            return GetEntries().Length - before.Length;
        }
    }

    public bool MatchesAny(CacheEntry[] records)
    {
        return GetEntries().Any(x => records.Any(r => r.Binding.Range == x.Range));
    }

    public void Synchronize()
    {
        // The query is deferred, so the removal step reads the records again after validation has
        // run.
        var bound = RecordHub.Instance.Records
            .Where(x => x.Source == _key)
            .Select(x => x.Binding.Range);

        var added = GetEntries().Select(x => x.Range).Except(bound).ToArray();
        NotificationHub.ValidateSessions(added.Select(x => new Alert { Range = x, g = LabelKind.Released }).ToArray(), _key, false);

        var removed = bound.Except(GetEntries().Select(x => x.Range)).ToArray();
        NotificationHub.DropRecords(RecordHub.Instance.Records.Where(x => removed.Contains(x.Binding.Range)).ToArray(), false);
    }
}

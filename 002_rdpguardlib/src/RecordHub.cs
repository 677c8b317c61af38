/*
 * Keeps an in-memory collection of grouped rule records in step with the rules stored through
 * SnapshotBuilder, using one lazily created shared instance whose constructor loads the rules
 * already stored. Each ConfigSource holds a batch of CacheEntry items that share a label, kind,
 * placement and address family, and is written as one stored rule. Inserts split entries by
 * address family and into batches, then merge each batch into an existing record with room or
 * write a new one. Replace, remove and compact delete stored rules and rebuild them from the
 * surviving items, updating the collection to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Rule manipulator class using a singleton instance.
/// </summary>
internal sealed partial class RecordHub
{
    #region Singleton
    private static readonly Lazy<RecordHub> instance = new Lazy<RecordHub>(() => new RecordHub());
    public static RecordHub Instance => RecordHub.instance.Value;
    #endregion

    private readonly EntryCollection entries;
    /// <summary>
    /// Serves both as the chunk size for inserts and as the merge cap: a record takes more items
    /// only while its combined count stays below this value.
    /// </summary>
    private readonly ushort batchSize = 1000;
    public CacheEntry[] Items => this.entries.Endpoints;

    private RecordHub()
    {
        // With a size of 1, FindMergeTarget can never match, because the combined count is at
        // least 1, so each entry becomes its own rule.
        if (OsVersion.IsWindows7) this.batchSize = 1;
        using (var builder = new SnapshotBuilder())
        {
            builder.Open();
            this.entries = new EntryCollection(builder.Rules);
        }
    }

    public void InsertItem(CacheEntry a) => this.InsertItems(new[] { a }, StringTable.Get(15541));

    public void InsertItems(CacheEntry[] a, string b)
    {
        var filter = ServiceSettings2.Instance.Window;
        // Null placements produce a single rule with no kind or placement, while exclusions
        // produce rules per placement built from the filter ids.
        var c = filter.HasExclusions ? Placement.FromIds(filter.Ids) : null;
        this.Insert(a, b, c);
    }

    public void InsertItemsAt(CacheEntry[] a, string b, PortFilter c) => this.Insert(a, b, Placement.FromFilter(c));

    private void Insert(CacheEntry[] a, string b, Placement[] c)
    {
        // Nothing is written when there are no items, or when a placement list was given but is
        // empty.
        if (EnumerableExtensions.IsNullOrEmpty(a) || (c != null && !c.Any())) return;
        using (var builder = new SnapshotBuilder())
        {
            builder.Open();

            if (a.Length > 1) builder.BeginTransaction();
            // Grouping by address family keeps each rule to one family, as FindMergeTarget and
            // AddRule both judge the family by the first item. For example, 2500 IPv4 entries give
            // chunks of 1000, 1000 and 500, and with two placements each chunk yields four records
            // (Tcp and Udp per placement), twelve in all.
            foreach (var group in a.GroupBy(x => x.Target.Range.IsIPv6))
                this.entries.AddRange(EnumerableExtensions.Batch(group, this.batchSize).Select(chunk => this.BuildEntries(builder, chunk.ToArray(), c, b)).SelectMany(x => x).ToArray());
            if (a.Length > 1) builder.CommitTransaction();
        }
    }

    private ConfigSource[] BuildEntries(SnapshotBuilder a, CacheEntry[] b, Placement[] c, string d)
    {
        if (c == null) return new[] { MergeEntry(a, b, null, null, d) };
        return c.Select(p => new[] { this.MergeEntry(a, b, KeyKind.Tcp, p, d), MergeEntry(a, b, KeyKind.Udp, p, d) }).SelectMany(x => x).ToArray();
    }

    private ConfigSource MergeEntry(SnapshotBuilder a, CacheEntry[] b, KeyKind? c, Placement? d, string e)
    {
        // A matching record is deleted from the store and the collection, and its items are
        // appended after the new batch. For example, an existing 300 plus a new 500 are rewritten
        // as one rule of 800.
        var f = this.FindMergeTarget(b, c, d, e);
        if (f != null)
        {
            a.DeleteRule(f);
            this.entries.Remove(f);
        }
        var g = null == f ? b : b.Concat(f.Items).ToArray();
        return this.CreateEntry(a, g, c, d, e);
    }

    /// <summary>
    /// The first record with the same label, kind, placement and address family whose combined
    /// count stays strictly below batchSize is chosen.
    /// </summary>
    private ConfigSource FindMergeTarget(CacheEntry[] a, KeyKind? b, Placement? c, string d) => entries.Items.FirstOrDefault(x => (x.Label == d && x.Kind == b && x.Detail == c) && (x.Items.Length + a.Length) < batchSize && x.Items.First().Target.Range.IsIPv6 == a.First().Target.Range.IsIPv6);

    /// <summary>
    /// Writes the rule and returns a record carrying its key; ShortCode is set only when the
    /// placement has a port. Callers add the result to the collection themselves.
    /// </summary>
    private ConfigSource CreateEntry(SnapshotBuilder a, CacheEntry[] b, KeyKind? c, Placement? d, string e) => new ConfigSource
    {
        Key = a.AddRule(b.First().Target.Range.IsIPv6, Category.Value4097, c, d, Tier.Value11, b.Select(x => x.Target.Range).ToArray(), e, ConfigSource.ToBytes(b)),
        Label = e,
        Kind = c,
        ShortCode = d?.HasPort ?? false ? d.Value.Port : (ushort?)null,
        Detail = d,
        Items = b
    };

    public void Replace(CacheEntry a)
    {
        Func<CacheEntry, bool> isSameSlot = x => x.Target.Range == a.Target.Range && x.Mode == a.Mode && x.Target.Scope == a.Target.Scope;
        var b = entries.Items.Where(x => x.Items.Any(isSameSlot)).ToArray();
        if (!b.Any()) return;

        using (var builder = new SnapshotBuilder())
        {
            builder.BeginTransaction();

            var c = new ConfigSource[b.Length];
            for (var index = 0; index < b.Length; index++)
            {
                var d = b[index];
                // Every item in the same range, mode and scope is swapped for the new entry, and
                // the record is rebuilt under its old kind, placement and label.
                var items = d.Items.Select(x => isSameSlot(x) ? a : x).ToArray();
                builder.DeleteRule(d);

                c[index] = CreateEntry(builder, items, d.Kind, d.Detail, d.Label);
            }
            builder.CommitTransaction();

            // Cleanup
            foreach (var e in b) entries.Remove(e);

            entries.AddRange(c);
        }
    }

    public void RemoveByKeys(IpAddressRange[] a)
    {
        using (var builder = new SnapshotBuilder())
        {
            if (a.Length > 1) builder.BeginTransaction();

            // Surviving items are written as a new record before the old one is deleted; a record
            // that has no items left is only deleted.
            var b = entries.Items.Where(x => a.Any(r => x.Items.Any(y => y.Target.Range == r))).ToArray();
            for (var c = 0; c < b.Length; c++)
            {
                var d = b[c];
                var e = d.Items.Where(x => !a.Contains(x.Target.Range)).ToArray();
                if (e.Any())
                    entries.Add(CreateEntry(builder, e, d.Kind, d.Detail, d.Label));
                builder.DeleteRule(d);
                entries.Remove(d);
            }

            if (a.Length > 1) builder.CommitTransaction();
        }
    }

    public void RemoveByName(string a)
    {
        using (var builder = new SnapshotBuilder())
        {
            builder.BeginTransaction();
            var b = entries.Items.Where(x => a == x.Label).ToArray();
            for (var c = 0; c < b.Length; c++)
            {
                var d = b[c];
                builder.DeleteRule(d);
                entries.Remove(d);
            }

            builder.CommitTransaction();
        }
    }

    public void ClearAll()
    {
        using (var builder = new SnapshotBuilder())
        {
            builder.BeginTransaction();

            // Every stored rule is deleted before the collection is emptied and the builder is
            // flushed.
            entries.Items.ForEach(x => builder.DeleteRule(x));
            builder.CommitTransaction();

            entries.Clear();

            builder.Flush();
        }
    }

    public void Compact()
    {
        using (var builder = new SnapshotBuilder())
        {
            builder.BeginTransaction();
            var a = entries.Items.Where(x => StringTable.Get(15609) == x.Label).ToArray();
            for (var b = 0; b < a.Length; b++)
                builder.DeleteRule(a[b]);
            // Rules with this label are read back inside the same transaction and added after the
            // deleted records leave the collection.
            var c = builder.FindRules(StringTable.Get(15521));
            builder.CommitTransaction();
            for (var b = 0; b < a.Length; b++)
            {
                var d = a[b];
                entries.Remove(d);
            }
            entries.AddRange(c);
        }
    }
}

/*
 * Keeps a list of host entries in a JSON file in the settings folder and caches it in memory. The
 * first call to GetEntries reads the file, and an absent file gives an empty list. SetEntries
 * checks every entry and removes duplicates before it writes the file and replaces the cache.
 * Subclasses use IsFixed to set which entries are accepted.
 */
using System;
using System.IO;
using System.Linq;

internal abstract class EntryStore2
{
    private readonly object _guard = new object();
    private HostEntry[] _items;

    protected virtual bool IsFixed => false;

    private readonly string _filename;
    /// <summary>
    /// The folder is read on each access, so a folder change in the settings moves the store.
    /// </summary>
    private string Filename => Path.Combine(ServiceSettings2.Instance.FolderPath, _filename);

    protected EntryStore2(string filename)
    {
        _filename = filename;
    }

    public virtual bool Contains(IpAddressRange ip)
    {
        return GetEntries().Any(x => x.MatchesRange(ip));
    }

    public HostEntry[] GetEntries()
    {
        lock (_guard)
        {
            if (_items == null)
                _items = File.Exists(Filename)
                    ? HostSnapshot.Parse(File.ReadAllText(Filename)).Entries
                    : new HostEntry[0];
        }

        return _items;
    }

    public virtual void SetEntries(HostEntry[] value)
    {
        // A null array is rejected as a format error and not as an argument error.
        if (value == null) throw new FormatException(StringTable.Get(61861));

        for (var i = 0; i < value.Length; i++)
        {
            var item = value[i];
            // The rule for a valid entry depends on the subclass's IsFixed value.
            if (item == null || !item.IsApplicable(IsFixed))
            {
                var value2 = item?.Domain;
                if (value2 == null) value2 = item?.Range?.ToRangeString();
                if (value2 == null) value2 = StringTable.Get(65107);

                var str = value2;
                if (string.IsNullOrWhiteSpace(str)) str = StringTable.Get(65413);

                // The position is 1-based, so an invalid third entry is reported as entry 3.
                throw new FormatException(string.Format(StringTable.Get(65464), i + 1, str));
            }
        }

        // Entries are rebuilt from DisplayName and Label, and names are compared without case, so
        // "Host" and "host" keep only the first.
        var items = value.Select(x => new HostEntry(x.DisplayName, x.Label))
            .GroupBy(x => x.DisplayName, StringComparer.OrdinalIgnoreCase)
            .Select(x => x.First())
            .ToArray();

        lock (_guard)
        {
            // The file is written before the cache changes, so a failed write leaves the previous
            // entries in memory.
            AtomicFileWriter.WriteAllTextAtomic(Filename, new HostSnapshot(items).ToJson());
            _items = items;
        }
    }
}

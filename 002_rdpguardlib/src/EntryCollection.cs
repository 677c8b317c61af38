using System.Collections.Generic;
using System.Linq;

internal sealed class EntryCollection
{
    /// <summary>
    /// Stores one entry per address range
    /// </summary>
    public CacheEntry[] Endpoints { get; private set; } = new CacheEntry[] { };

    public List<ConfigSource> Items { get; private set; }

    /// <summary>
    /// Create a new collection of profiles
    /// </summary>
    /// <param name="items">Set of profiles</param>
    public EntryCollection(ConfigSource[] items)
    {
        Items = items.ToList();

        // Endpoints is recomputed after every change to Items, so it always reflects the current
        // sources.
        Rebuild();
    }

    /// <summary>
    /// Add a new profile
    /// </summary>
    /// <param name="item">The profile to add</param>
    public void Add(ConfigSource item)
    {
        AddRange(new[] { item });
    }

    /// <summary>
    /// Add one or more profiles to the list of profiles
    /// </summary>
    /// <param name="items">Set of profiles</param>
    public void AddRange(ConfigSource[] items)
    {
        Items.AddRange(items);

        Rebuild();
    }

    /// <summary>
    /// Remove a profile
    /// </summary>
    /// <param name="item">The profile to remove</param>
    public void Remove(ConfigSource item)
    {
        // Removing a source that is not in the list leaves Items unchanged, but the rebuild still
        // runs.
        Items.Remove(item);

        Rebuild();
    }

    /// <summary>
    /// Remove all profiles
    /// </summary>
    public void Clear()
    {
        Items.Clear();

        Rebuild();
    }

    /// <summary>
    /// Re-calculate the entry with the highest priority for each range
    /// </summary>
    protected void Rebuild()
    {
        // Entries are grouped by rule range; within each group a non-expired entry wins over an
        // expired one (false sorts before true), then the newest timestamp wins. Sources with null
        // entries are skipped, so an empty or all-null list yields an empty array.
        Endpoints = Items.Where(source => source.Items != null).Select(source => source.Items).SelectMany(entries => entries).GroupBy(entry => entry.Rule.Range).Select(group => group.OrderBy(entry => entry.IsExpired).ThenByDescending(entry => entry.Timestamp).First()).ToArray();
    }
}

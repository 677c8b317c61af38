/*
 * Keeps a lazily loaded array of CacheEntry3 items that mirrors "entries.xml" in the settings
 * folder, with every public method holding one shared lock. LoadEntries parses the file once,
 * passes it to ProtectedStore and keeps the stored name, or re-saves the entries to get a name.
 * SaveEntries replaces the cached array and sets FilePath from the protected save. Export and
 * import move entries in an EntryBundle stamped with FilePath, and import only accepts a bundle
 * carrying the same path.
 */
using System;
using System.IO;
using System.Linq;

internal static class EntryStore
{
    private static readonly object sync = new object();
    /// <summary>
    /// Null means not loaded yet; only LoadEntries and SaveEntries assign it.
    /// </summary>
    private static CacheEntry3[] entries = null;

    public static string FilePath { get; private set; }

    private static string StorePath => Path.Combine(ServiceSettings2.Instance.FolderPath, "entries.xml");

    private static string ToXml(CacheEntry3[] items)
    {
        // Concatenates each item's b() output inside one root element; an empty array gives
        // "<entries></entries>".
        return "<entries>" + string.Join(string.Empty, items.Select(item => item.b())) + "</entries>";
    }

    private static CacheEntry3[] FromXml(string xml)
    {
        // Reverses ToXml: each child of the root element is turned back into an entry from its
        // outer XML.
        return SafeXmlDocument.FromXml(xml).RootChildNodes.Select(node => CacheEntry3.c(node.OuterXml)).ToArray();
    }

    public static CacheEntry3[] LoadEntries()
    {
        lock (sync)
        {
            if (entries == null)
            {
                CacheEntry3[] loaded = new CacheEntry3[0];
                string storedName = null;

                if (File.Exists(StorePath))
                {
                    string text = SecureFileOps.ReadText("entries.xml", false);
                    loaded = FromXml(text);
                    ProtectedStore.ImportEntries("entries.xml", text, BindingBuilder.BuildFromFields(loaded), null);
                    if (ProtectedStore.IsStoreFlagged(text))
                        storedName = ProtectedStore.GetStoredName(text);
                }
                else if (ProtectedStore.HasStoreFile)
                {
                    // A protected store exists while entries.xml is gone, so this throws rather
                    // than starting from an empty list.
                    throw new StoreException(ErrorCode.r, Array.Empty<string>());
                }

                // With no stored name (file absent or not flagged), saving is what sets both
                // entries and FilePath; the nested lock is re-entrant, so the call is allowed
                // here.
                if (string.IsNullOrEmpty(storedName))
                {
                    SaveEntries(loaded);
                }
                else
                {
                    FilePath = storedName;
                    entries = loaded;
                }
            }

            return entries;
        }
    }

    public static void SaveEntries(CacheEntry3[] items)
    {
        lock (sync)
        {
            // The save callback and bindings are built from a parsed copy of the serialized form
            // rather than from the caller's array.
            CacheEntry3[] copy = FromXml(ToXml(items));
            entries = items;
            FilePath = ProtectedStore.SaveProtectedStore("entries", () => ToXml(copy), BindingBuilder.BuildFromFields(copy), false);
        }
    }

    public static string ExportEntries()
    {
        lock (sync)
        {
            // Calling LoadEntries while this thread already holds the lock is allowed because C#
            // locks are re-entrant.
            CacheEntry3[] copy = FromXml(ToXml(LoadEntries()));
            BindingBuilder.ApplyAll(BindingBuilder.BuildFromFields(copy), FilePath, null);
            return new EntryBundle(copy) { avi = FilePath }.a();
        }
    }

    public static void ImportEntries(EntryBundle bundle)
    {
        lock (sync)
        {
            CacheEntry3[] current = LoadEntries();
            // A bundle exported under a different FilePath is rejected with ErrorCode.q before any
            // bindings are merged.
            if (bundle.avi != FilePath)
                throw new StoreException(ErrorCode.q, Array.Empty<string>());

            // Bindings are merged before SaveEntries replaces the current entries with the
            // bundle's entries.
            BindingBuilder.MergeBindings(BindingBuilder.BuildFromFields(bundle.avh), BindingBuilder.BuildFromFields(current), FilePath);
            SaveEntries(bundle.avh);
        }
    }
}

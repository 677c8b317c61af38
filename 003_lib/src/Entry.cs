/*
 * Parses one key/value entry from text split at a separator and builds a glob matcher over its
 * value, so subclasses only decide whether a match accepts or rejects.
 */
using System.Collections.Generic;

internal abstract class Entry
{
    private KeyValuePair<string, string> pair;

    protected GlobPattern matcher;

    public string Key => pair.Key;

    public string Value => pair.Value;

    protected Entry(string text, string separator)
    {
        StringExtensions.TrySplitPair(text, separator, out pair);
        // The pattern is built once here from the value, and each Accepts call only tests against
        // it.
        this.matcher = new GlobPattern(pair.Value);
    }

    /// <summary>
    /// Any "!=" in the text makes an exclude entry.
    /// </summary>
    public static Entry Create(string text) => text.Contains("!=") ? (Entry)new ExcludeEntry(text) : new IncludeEntry(text);

    protected abstract bool Accepts(string value);

    public abstract override string ToString();
}

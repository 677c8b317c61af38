/*
 * Wraps a caller's dictionary for two-way lookups that return fixed defaults when nothing matches;
 * both indexers route through the virtual GetValue and GetKey, so subclasses can change that
 * behaviour.
 */
using System;
using System.Collections.Generic;
using System.Linq;

class DictionaryWithDefaults<TKey, TValue>
{
    protected readonly Dictionary<TKey, TValue> entries;
    protected readonly TKey defaultKey;
    protected readonly TValue defaultValue;
    public DictionaryWithDefaults(Dictionary<TKey, TValue> entries, TKey defaultKey, TValue defaultValue) { this.entries = entries; this.defaultKey = defaultKey; this.defaultValue = defaultValue; }
    public virtual TValue GetValue(TKey key) { if (!entries.ContainsKey(key)) return defaultValue; return entries[key]; }
    /// <summary>
    /// Linear scan where the first value that Equals the argument wins; a null stored value throws
    /// here.
    /// </summary>
    public virtual TKey GetKey(TValue value) { foreach (var entry in entries) if (entry.Value.Equals(value)) return entry.Key; return defaultKey; }

    public TKey[] KeyArray => entries.Keys.ToArray();
    public TValue this[TKey _type] => GetValue(_type);
    public TKey this[TValue _t] => GetKey(_t);
}

/*
 * A string-valued lookup whose ThrowOnMissing and IgnoreCase flags turn default fallbacks into
 * exceptions and exact value matches into invariant-culture case-insensitive ones.
 */
using System;

partial class StrictLookup<TKey> : DictionaryWithDefaults<TKey, string>
{
    public bool ThrowOnMissing;
    public bool IgnoreCase;
    public override string GetValue(TKey key) { if (!entries.ContainsKey(key)) if (ThrowOnMissing == true) throw new Exception(string.Format(StringTable.bj(49513), key)); return base.GetValue(key); }
    public override TKey GetKey(string value)
    {
        if (IgnoreCase == true)
        {
            foreach (var entry in entries)
                if (entry.Value.Equals(value, StringComparison.InvariantCultureIgnoreCase))
                    return entry.Key;

            if (ThrowOnMissing == true)
                throw new Exception(StringTable.bj(49581) + value);
            return defaultKey;
        }

        // The case-sensitive path returns defaultKey from the base scan without checking
        // ThrowOnMissing.
        return base.GetKey(value);
    }
}

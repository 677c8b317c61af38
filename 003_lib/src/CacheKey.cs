/*
 * Holds an immutable key of name, tag and timestamp with value equality, so instances can key
 * dictionaries or sets, and converts it to and from a JSON object whose timestamp is stored as a
 * long.
 */
using System;
using Newtonsoft.Json.Linq;

sealed class CacheKey : IEquatable<CacheKey>
{
    public readonly string Name;
    public readonly string Tag;
    public readonly DateTime Timestamp;

    public CacheKey(string name, string tag, DateTime timestamp)
    {
        this.Name = name;
        this.Tag = tag;
        this.Timestamp = timestamp;
    }

    public bool Equals(CacheKey other)
    {
        // DateTime equality compares ticks only, so timestamps that differ just in Kind still
        // match.
        return !(other is null) && Name == other.Name && Tag == other.Tag && Timestamp == other.Timestamp;
    }

    public override bool Equals(object obj)
    {
        return obj is CacheKey other && Equals(other);
    }

    public override int GetHashCode()
    {
        // A null name or tag adds 0 to the XOR.
        return (Name?.GetHashCode() ?? 0) ^ (Tag?.GetHashCode() ?? 0) ^ Timestamp.GetHashCode();
    }

    public JObject ToJson()
    {
        return new JObject
        {
            [ResourceStrings.Lookup(1143)] = Name,
            [ResourceStrings.Lookup(4645)] = Tag,
            [ResourceStrings.Lookup(4608)] = Timestamp.ToBinary()
        };
    }

    public static CacheKey FromJson(JToken jToken)
    {
        return new CacheKey((string)jToken[ResourceStrings.Lookup(4734)], (string)jToken[ResourceStrings.Lookup(4729)], DateTime.FromBinary((long)jToken[ResourceStrings.Lookup(4726)]));
    }
}

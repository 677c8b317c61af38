/*
 * Holds a port list plus a mode and serializes it to JSON through a nested converter. Equality
 * ignores port order and treats a null port array as empty, and the hash is built to match that
 * equality. IsActive reports whether the filter applies.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using rdpguard.lib;
using System;
using System.Linq;
using System.Reflection;

[JsonConverter(typeof(PortFilter.PortFilterJsonConverter))]
public class PortFilter
{
    public PortsMode Mode;

    public ushort[] Ports = new ushort[0];

    public bool IsActive
    {
        get
        {
            // True when Mode is the enum's default value, whatever Ports holds; otherwise only
            // when Ports has at least one entry.
            return Mode == default(PortsMode) || !EnumerableExtensions.IsNullOrEmpty(Ports);
        }
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }
        if ((object)this == obj)
        {
            return true;
        }
        if (obj.GetType() != GetType())
        {
            return false;
        }
        return EqualsCore((PortFilter)obj);
    }

    public bool IsEqualTo(PortFilter other)
    {
        if ((object)other == null)
        {
            return false;
        }
        if ((object)this == (object)other)
        {
            return true;
        }
        return EqualsCore(other);
    }

    private bool EqualsCore(PortFilter other)
    {
        // Both lists are sorted before comparing, so {443, 80} equals {80, 443}. Duplicates still
        // count: {80, 80} differs from {80}.
        if (Mode == other.Mode && (Ports ?? new ushort[0]).OrderBy((ushort port) => port).SequenceEqual((other.Ports ?? new ushort[0]).OrderBy((ushort port) => port)))
        {
            return true;
        }
        return false;
    }

    public override int GetHashCode()
    {
        // Port hashes are summed, so order does not change the result, matching EqualsCore. For
        // example, {80, 443} and {443, 80} both add 523. A null array and an empty one both
        // contribute 0.
        return (unchecked(-2128831035 * 16777619) ^ Mode.GetHashCode()) * 16777619 ^ ((Ports != null) ? (Ports ?? new ushort[0]).Sum((ushort port) => port.GetHashCode()) : 0);
    }

    public static bool operator ==(PortFilter _set1, PortFilter _set2)
    {
        // A null left side equals only a null right side, so comparing two nulls never
        // dereferences either.
        if ((object)_set1 != null)
        {
            return _set1.IsEqualTo(_set2);
        }
        return (object)_set2 == null;
    }

    public static bool operator !=(PortFilter _set1, PortFilter _set2)
    {
        return !(_set1 == _set2);
    }

    private class PortFilterJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            PortFilter filter = (PortFilter)value;
            writer.WriteStartObject();
            writer.WritePropertyName(StringTable.bj(16393));
            // Mode is written as its integer value, not its name.
            serializer.Serialize(writer, (int)filter.Mode);
            writer.WritePropertyName(StringTable.bj(21076));
            serializer.Serialize(writer, filter.Ports);
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject json = JObject.Load(reader);
            PortFilter filter = new PortFilter();
            // A missing key leaves the constructor defaults: Mode keeps the default enum value and
            // Ports stays an empty array.
            if (json.TryGetValue(StringTable.bj(13872), out var value))
            {
                filter.Mode = (PortsMode)(int)value;
            }
            if (json.TryGetValue(StringTable.bj(15578), out var value2))
            {
                filter.Ports = value2.ToObject<ushort[]>();
            }
            return filter;
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(PortFilter).IsAssignableFrom(objectType);
        }
    }
}

/*
 * Describes a port selection as a mode plus a port list, with a nested Json.NET converter that
 * writes the mode as an integer alongside the array. Reading starts from defaults, so absent
 * properties keep them. Equals(object) and SetEquals both delegate to EqualsCore, which compares
 * modes and the sorted port lists. The == operator goes through SetEquals. GetHashCode mixes the
 * mode with an order-independent sum of ports, so sets that compare equal hash alike.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using rdpguard.lib;
using System;
using System.Collections.Generic;
using System.Linq;

[JsonConverter(typeof(PortSetConverter))]
public class PortSet
{
    public PortsMode Mode;
    public ushort[] Ports = new ushort[] { };
    /// <summary>
    /// A set counts as empty when its mode is AllPorts or when its Ports array is not null or empty,
    /// exactly as the expression reads.
    /// </summary>
    public bool IsEmptySet => Mode == PortsMode.AllPorts
        || !CollectionExtensions.IsNullOrEmpty(Ports);

    class PortSetConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var portSet = (PortSet)value;
            writer.WriteStartObject();
            writer.WritePropertyName(ResourceStrings.Lookup(57644));
            // The mode is stored as its integer value, so renumbering PortsMode changes how stored
            // data is read.
            serializer.Serialize(writer, (int)portSet.Mode);
            writer.WritePropertyName(ResourceStrings.Lookup(57650));
            serializer.Serialize(writer, portSet.Ports);
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var json = JObject.Load(reader);
            PortSet weakness = new PortSet();
            if (json.TryGetValue(ResourceStrings.Lookup(57646), out var mode))
                weakness.Mode = (PortsMode)(int)mode;
            if (json.TryGetValue(ResourceStrings.Lookup(57640), out var ports))
                weakness.Ports = ports.ToObject<ushort[]>();
            return weakness;
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(PortSet).IsAssignableFrom(objectType);
        }
    }

    public override bool Equals(object other)
    {
        if (other == null)
            return false;
        if (ReferenceEquals(this, other))
            return true;
        // PortSet is not sealed, and this check makes a subclass instance never equal a base
        // instance through Equals(object).
        if (other.GetType() != this.GetType())
            return false;
        return EqualsCore((PortSet)other);
    }

    /// <summary>
    /// Unlike Equals(object), there is no type check here, so == compares instances of different
    /// PortSet types by content alone.
    /// </summary>
    public bool SetEquals(PortSet other)
    {
        if (!(object.ReferenceEquals(other, null)))
        {
            if (object.ReferenceEquals(this, other))
                return true;
            return EqualsCore(other);
        }
        else
            return false;
    }

    private bool EqualsCore(PortSet other)
    {
        if (Mode == other.Mode)
            return (Ports ?? new ushort[] { }).OrderBy(port => port).SequenceEqual((other.Ports ?? new ushort[] { }).OrderBy(port => port));
        return false;
    }

    public override int GetHashCode()
    {
        // The port sum does not depend on order, matching EqualsCore. Null and empty Ports both
        // contribute 0, which keeps the hash consistent with EqualsCore treating them alike.
        return (unchecked((int)2166136261 * 16777619) ^ Mode.GetHashCode()) * 16777619 ^ (Ports != null ? Ports.Sum(port => port.GetHashCode()) : 0);
    }

    public static bool operator ==(PortSet _set1, PortSet _set2)
    {
        // A null left side equals only a null right side; a null right side with a non-null left
        // gives false through SetEquals.
        if (!(object.ReferenceEquals(_set1, null)))
            return _set1.SetEquals(_set2);
        else
            return object.ReferenceEquals(_set2, null);
    }

    public static bool operator !=(PortSet _set1, PortSet _set2)
    {
        return !(_set1 == _set2);
    }
}

/*
 * Holds guard configuration and round-trips it through JSON and Base64 text. ToEncodedString
 * serializes with JsonConvert, which the attribute routes through the nested converter, then UTF-8
 * and Base64 encodes the result; FromEncodedString reverses those steps. The converter writes
 * enums as integers, rules via AccessRule.ToDictionary, and port sets via PortSet's own converter.
 * Reading starts from a default GuardSettings and overwrites only the properties present, so
 * absent ones keep the field defaults.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using rdpguard.lib;
using System;
using System.Linq;
using System.Text;

/// <summary>
/// Because of this attribute, JsonConvert uses the custom WriteJson/ReadJson for every
/// GuardSettings instead of reflecting over the public fields.
/// </summary>
[JsonConverter(typeof(GuardSettingsConverter))]
sealed class GuardSettings
{
    public bool Notify;
    public GeoIPMode Mode;
    public GeoIPDBVersion DbVersion;
    /// <summary>
    /// Enabled, AutoBlock and Logging default to true and the other flags to false; these values
    /// survive deserialization whenever their property is missing.
    /// </summary>
    public bool Enabled = true;
    public bool Verbose;
    /// <summary>
    /// Arrays start empty rather than null, because WriteJson calls Rules.Select and LINQ throws on
    /// a null source.
    /// </summary>
    public AccessRule[] Rules = new AccessRule[] { };
    public AddressRule[] Exceptions = new AddressRule[] { };
    public PortSet LocalPorts = new PortSet();
    public PortSet RemotePorts = new PortSet();
    public PortSet ExcludedPorts = new PortSet();
    public bool AutoBlock = true;
    public bool Logging = true;
    public bool ShowWarnings;
    public bool DebugMode;

    public string ToEncodedString()
    {
        // The steps are object, then JSON text, then UTF-8 bytes, then Base64, so the result holds
        // only Base64 characters and can be stored as plain text.
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this)));
    }

    public static GuardSettings FromEncodedString(string text)
    {
        // Null or empty input yields default settings. Text that is not valid Base64 makes
        // Convert.FromBase64String throw FormatException.
        if (!string.IsNullOrEmpty(text))
            return JsonConvert.DeserializeObject<GuardSettings>(Encoding.UTF8.GetString(Convert.FromBase64String(text)));
        else
            return new GuardSettings();
    }

    class GuardSettingsConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var settings = (GuardSettings)value;
            writer.WriteStartObject();
            writer.WritePropertyName(ResourceStrings.Lookup(57596));
            serializer.Serialize(writer, settings.Notify);
            writer.WritePropertyName(ResourceStrings.Lookup(57499));
            // Enums are stored by numeric value, so renumbering GeoIPMode or GeoIPDBVersion
            // members changes how existing stored settings are read.
            serializer.Serialize(writer, (int)settings.Mode);
            writer.WritePropertyName(ResourceStrings.Lookup(57473));
            serializer.Serialize(writer, (int)settings.DbVersion);
            writer.WritePropertyName(ResourceStrings.Lookup(57478));
            serializer.Serialize(writer, settings.Enabled);
            writer.WritePropertyName(ResourceStrings.Lookup(57481));
            serializer.Serialize(writer, settings.Verbose);
            writer.WritePropertyName(ResourceStrings.Lookup(57566));
            // Each rule is written as the dictionary from ToDictionary and read back with
            // AccessRule.FromJObject, so those two methods must agree on the shape.
            serializer.Serialize(writer, settings.Rules.Select(rule => rule.ToDictionary()));
            writer.WritePropertyName(ResourceStrings.Lookup(57659));
            serializer.Serialize(writer, settings.Exceptions);
            writer.WritePropertyName(ResourceStrings.Lookup(57544));
            serializer.Serialize(writer, settings.LocalPorts);
            writer.WritePropertyName(ResourceStrings.Lookup(57654));
            serializer.Serialize(writer, settings.RemotePorts);
            writer.WritePropertyName(ResourceStrings.Lookup(57560));
            serializer.Serialize(writer, settings.ExcludedPorts);
            writer.WritePropertyName(ResourceStrings.Lookup(57661));
            serializer.Serialize(writer, settings.AutoBlock);
            writer.WritePropertyName(ResourceStrings.Lookup(57553));
            serializer.Serialize(writer, settings.Logging);
            writer.WritePropertyName(ResourceStrings.Lookup(57542));
            serializer.Serialize(writer, settings.ShowWarnings);
            writer.WritePropertyName(ResourceStrings.Lookup(57557));
            serializer.Serialize(writer, settings.DebugMode);
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var json = JObject.Load(reader);
            // existingValue is ignored; a new default object is filled instead.
            var settings = new GuardSettings();
            // The explicit JToken-to-bool casts here and below throw if a present token cannot be
            // converted to a boolean.
            if (json.TryGetValue(ResourceStrings.Lookup(57745), out var notify))
                settings.Notify = (bool)notify;
            // Casting any integer to the enum succeeds even when it matches no defined member; for
            // example, 7 becomes an undefined GeoIPMode value without error.
            if (json.TryGetValue(ResourceStrings.Lookup(57736), out var mode))
                settings.Mode = (GeoIPMode)(int)mode;
            if (json.TryGetValue(ResourceStrings.Lookup(58039), out var dbVersion))
                settings.DbVersion = (GeoIPDBVersion)(int)dbVersion;
            if (json.TryGetValue(ResourceStrings.Lookup(58034), out var enabled))
                settings.Enabled = (bool)enabled;
            if (json.TryGetValue(ResourceStrings.Lookup(58013), out var verbose))
                settings.Verbose = (bool)verbose;
            if (json.TryGetValue(ResourceStrings.Lookup(58010), out var rules))
                settings.Rules = rules.ToObject<JObject[]>().Select(rule => AccessRule.FromJObject(rule)).ToArray();
            if (json.TryGetValue(ResourceStrings.Lookup(58004), out var exceptions))
                settings.Exceptions = exceptions.ToObject<AddressRule[]>();
            if (json.TryGetValue(ResourceStrings.Lookup(58007), out var localPorts))
                settings.LocalPorts = localPorts.ToObject<PortSet>();
            if (json.TryGetValue(ResourceStrings.Lookup(58003), out var remotePorts))
                settings.RemotePorts = remotePorts.ToObject<PortSet>();
            if (json.TryGetValue(ResourceStrings.Lookup(57999), out var excludedPorts))
                settings.ExcludedPorts = excludedPorts.ToObject<PortSet>();
            if (json.TryGetValue(ResourceStrings.Lookup(57988), out var autoBlock))
                settings.AutoBlock = (bool)autoBlock;
            if (json.TryGetValue(ResourceStrings.Lookup(57984), out var logging))
                settings.Logging = (bool)logging;
            if (json.TryGetValue(ResourceStrings.Lookup(58109), out var showWarnings))
                settings.ShowWarnings = (bool)showWarnings;
            if (json.TryGetValue(ResourceStrings.Lookup(58106), out var debugMode))
                settings.DebugMode = (bool)debugMode;
            return settings;
        }

        public override bool CanConvert(Type objectType)
        {
            // GuardSettings is sealed, so this matches only the exact GuardSettings type.
            return typeof(GuardSettings).IsAssignableFrom(objectType);
        }
    }
}

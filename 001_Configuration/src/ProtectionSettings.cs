/*
 * Holds the protection settings and stores them as one string. The object is written to JSON by
 * its nested converter, encoded as UTF-8 and then as Base64, and Deserialize undoes those steps in
 * reverse order. The converter maps each field to a fixed JSON key, and several keys differ from
 * the field names, so WriteJson and ReadJson must change together. Reading starts from a new
 * instance and overwrites only the keys that are present.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using rdpguard.lib;
using System;
using System.Linq;
using System.Text;


namespace Configuration
{
    [JsonConverter(typeof(ProtectionSettingsConverter))]
    internal sealed class ProtectionSettings
    {
        public bool Enabled;
        public GeoIPMode GeoIpMode;
        public GeoIPDBVersion GeoIpDbVersion;
        /// <summary>
        /// Defaults to true, as do CheckUpdates and CheckGeoDb, so data lacking their keys leaves
        /// them true.
        /// </summary>
        public bool ApplyDefaultRules = true;

        public bool CheckUpdates = true;

        public ManifestEntry[] Rules = new ManifestEntry[0];
        public HostEntry[] Exclusions = new HostEntry[0];

        /// <summary>
        /// Each port filter is written and read through PortFilter's own converter, nested here as
        /// a {PortsMode, Ports} object.
        /// </summary>
        public PortFilter TcpPorts = new PortFilter();
        public PortFilter UdpPorts = new PortFilter();
        public PortFilter IgnoredPorts = new PortFilter();

        public bool EnableAudit;

        public bool CheckGeoDb = true;
        public bool NotifyOnBlock;
        public bool LogEvents;

        /// <summary>
        /// Newtonsoft picks up ProtectionSettingsConverter from the class attribute, so the output
        /// carries the converter's keys rather than the field names.
        /// </summary>
        public string Serialize()
        {
            string json = JsonConvert.SerializeObject(this);
            byte[] json_bytes = Encoding.UTF8.GetBytes(json);

            return Convert.ToBase64String(json_bytes);
        }

        /// <summary>
        /// Null or empty input gives a fresh instance with defaults. Text that is not valid Base64
        /// makes Convert.FromBase64String throw a FormatException.
        /// </summary>
        public static ProtectionSettings Deserialize(string _data)
        {
            if (!string.IsNullOrEmpty(_data))
                return JsonConvert.DeserializeObject<ProtectionSettings>(
                    Encoding.UTF8.GetString(
                        Convert.FromBase64String(_data)));
            else return new ProtectionSettings();
        }


        private class ProtectionSettingsConverter : JsonConverter
        {
            /// <summary>
            /// Enums are written as integers. ApplyDefaultRules is stored under GeoIPUpdate and
            /// EnableAudit under TarpitEnabled. TcpPorts, UdpPorts and IgnoredPorts go under
            /// IncludeBlockPorts, IncludeAllowPorts and IncludeTarpitPorts. CheckUpdates goes under
            /// AutoThreshold, CheckGeoDb under TrayIconShowRecentAttack and NotifyOnBlock under
            /// TrayIconShowMinChartInfo.
            /// </summary>
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                ProtectionSettings config = (ProtectionSettings)value;
                writer.WriteStartObject();

                writer.WritePropertyName("Enabled");
                serializer.Serialize(writer, config.Enabled);

                writer.WritePropertyName("GeoIPMode");
                serializer.Serialize(writer, (int)config.GeoIpMode);

                writer.WritePropertyName("GeoIPDBVersion");
                serializer.Serialize(writer, (int)config.GeoIpDbVersion);

                writer.WritePropertyName("GeoIPUpdate");
                serializer.Serialize(writer, config.ApplyDefaultRules);

                writer.WritePropertyName("TarpitEnabled");
                serializer.Serialize(writer, config.EnableAudit);

                writer.WritePropertyName("BlockRules");
                // Each rule is written in its ToDictionary form and read back through
                // ManifestEntry.FromJson, so those two forms must agree; a null Rules array makes
                // Select throw here.
                serializer.Serialize(writer, config.Rules.Select(v => v.ToDictionary()));

                writer.WritePropertyName("RestrictedRanges");
                serializer.Serialize(writer, config.Exclusions);

                writer.WritePropertyName("IncludeBlockPorts");
                serializer.Serialize(writer, config.TcpPorts);

                writer.WritePropertyName("IncludeAllowPorts");
                serializer.Serialize(writer, config.UdpPorts);

                writer.WritePropertyName("IncludeTarpitPorts");
                serializer.Serialize(writer, config.IgnoredPorts);

                writer.WritePropertyName("AutoThreshold");
                serializer.Serialize(writer, config.CheckUpdates);

                writer.WritePropertyName("TrayIconShowRecentAttack");
                serializer.Serialize(writer, config.CheckGeoDb);

                writer.WritePropertyName("TrayIconShowMinChartInfo");
                serializer.Serialize(writer, config.NotifyOnBlock);

                writer.WritePropertyName("LogEvents");
                serializer.Serialize(writer, config.LogEvents);

                writer.WriteEndObject();
            }

            /// <summary>
            /// A key changed here without the same change in WriteJson leaves that field at its
            /// default on reading, and raises no error.
            /// </summary>
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var json_obj = JObject.Load(reader);

                ProtectionSettings config = new ProtectionSettings();

                if (json_obj.TryGetValue("Enabled", out var enabled))
                    config.Enabled = (bool)enabled;

                // The integer is cast without checking it against the defined GeoIPMode values;
                // the same holds for GeoIPDBVersion below.
                if (json_obj.TryGetValue("GeoIPMode", out var geoIpMode))
                    config.GeoIpMode = (GeoIPMode)(int)geoIpMode;

                if (json_obj.TryGetValue("GeoIPDBVersion", out var geoIpDbVersion))
                    config.GeoIpDbVersion = (GeoIPDBVersion)(int)geoIpDbVersion;

                if (json_obj.TryGetValue("GeoIPUpdate", out var applyDefaultRules))
                    config.ApplyDefaultRules = (bool)applyDefaultRules;

                if (json_obj.TryGetValue("TarpitEnabled", out var enableAudit))
                    config.EnableAudit = (bool)enableAudit;

                // Entries are read as raw JObjects so that each one is built by
                // ManifestEntry.FromJson rather than by the default serializer.
                if (json_obj.TryGetValue("BlockRules", out var rules))
                    config.Rules = rules.ToObject<JObject[]>().Select(v => ManifestEntry.FromJson(v)).ToArray();

                if (json_obj.TryGetValue("RestrictedRanges", out var exclusions))
                    config.Exclusions = exclusions.ToObject<HostEntry[]>();

                // ToObject uses a serializer that honours PortFilter's JsonConverter attribute, so
                // PortFilterConverter reads the nested object.
                if (json_obj.TryGetValue("IncludeBlockPorts", out var tcpPorts))
                    config.TcpPorts = ((JToken)tcpPorts).ToObject<PortFilter>();

                if (json_obj.TryGetValue("IncludeAllowPorts", out var udpPorts))
                    config.UdpPorts = ((JToken)udpPorts).ToObject<PortFilter>();

                if (json_obj.TryGetValue("IncludeTarpitPorts", out var ignoredPorts))
                    config.IgnoredPorts = ((JToken)ignoredPorts).ToObject<PortFilter>();

                if (json_obj.TryGetValue("AutoThreshold", out var checkUpdates))
                    config.CheckUpdates = (bool)checkUpdates;

                if (json_obj.TryGetValue("TrayIconShowRecentAttack", out var checkGeoDb))
                    config.CheckGeoDb = (bool)checkGeoDb;

                if (json_obj.TryGetValue("TrayIconShowMinChartInfo", out var notifyOnBlock))
                    config.NotifyOnBlock = (bool)notifyOnBlock;

                if (json_obj.TryGetValue("LogEvents", out var logEvents))
                    config.LogEvents = (bool)logEvents;

                return config;
            }

            public override bool CanConvert(Type objectType)
            {
                return typeof(ProtectionSettings).IsAssignableFrom(objectType);
            }
        }
    }
}

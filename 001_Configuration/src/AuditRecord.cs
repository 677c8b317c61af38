using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Configuration { [JsonConverter(typeof(AuditRecord.ApiCredentialsJsonConverter))]
    sealed class AuditRecord {
        string key;

        string secret;

        string type;

        public string Key {
            get => key;
            set => key = value;
        }

        public string Secret {
            get => secret;
            set => secret = value;
        }

        public string Type {
            get => type;
            set => type = value;
        }

        /// <summary>
        /// Serializes the object to a JSON string.
        /// </summary>
        public string ToJson() {
            // The attribute routes this through the custom converter, so the output holds exactly
            // the three properties, the secret included as given.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Deserialize the object from JSON. In case of null or empty, returns an empty instance.
        /// </summary>
        public static AuditRecord FromJson(string json) {
            // A JSON null literal still deserializes to null, not to an empty instance.
            return string.IsNullOrEmpty(json) ? new AuditRecord() : JsonConvert.DeserializeObject<AuditRecord>(json);
        }

        /// <summary>
        /// The converter fixes the JSON property names for writing and reading, independent of the
        /// C# property names.
        /// </summary>
        private class ApiCredentialsJsonConverter : JsonConverter {
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
                AuditRecord record = (AuditRecord)value;
                writer.WriteStartObject();
                writer.WritePropertyName(StringDecoder.Decode(4797));
                serializer.Serialize(writer, record.Key);
                writer.WritePropertyName(StringDecoder.Decode(3701));
                serializer.Serialize(writer, record.Secret);
                writer.WritePropertyName(StringDecoder.Decode(3703));
                serializer.Serialize(writer, record.Type);
                writer.WriteEndObject();
            }

            /// <summary>
            /// existingValue is ignored and a new record is always returned. Missing properties
            /// stay null, and a non-string value such as an object or array throws on the string
            /// cast.
            /// </summary>
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
                JObject json = JObject.Load(reader);
                AuditRecord record = new AuditRecord();
                if (json.TryGetValue(StringDecoder.Decode(3609), out JToken keyToken))
                    record.Key = (string)keyToken;
                if (json.TryGetValue(StringDecoder.Decode(3602), out JToken secretToken))
                    record.Secret = (string)secretToken;
                if (json.TryGetValue(StringDecoder.Decode(2771), out JToken typeToken))
                    record.Type = (string)typeToken;
                return record;
            }

            /// <summary>
            /// Subclasses would also match, but the class is sealed, so only AuditRecord does.
            /// </summary>
            public override bool CanConvert(Type objectType) => typeof (AuditRecord).IsAssignableFrom(objectType);
        }
    }
}

/*
 * Holds connection settings and turns them into one Base64 text value and back, through JSON
 * written and read by a nested converter. Kind travels as its integer value. ExtraConfig is nested
 * as an XML string: AuthSettings.ToXml produces it, and on reading SafeXmlDocument.FromXml and
 * AuthSettings.FromXml rebuild it. ReadJson starts from a new instance and only overwrites fields
 * whose key is present, so Port keeps 8080 and the other fields keep their type defaults when
 * their key is absent.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JsonWriter = Newtonsoft.Json.JsonWriter;

namespace Configuration
{
    [JsonConverter(typeof(ConnectionSettings.ConnectionSettingsConverter))]
    internal sealed class ConnectionSettings
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ConnectionSettings()
        {

        }

        public string Address;
        public bool IsEnabled;
        public string Username;
        public string Password;
        public AuthSettings ExtraConfig;
        /// <summary>
        /// This default survives deserialization whenever the port key is missing from the JSON.
        /// </summary>
        public int Port = 8080;
        public string Domain;
        /// <summary>
        /// Without a stored value, Kind holds the enum's zero value.
        /// </summary>
        public UpdateMode Kind;

        /// <summary>
        /// Converts this instance to a Base64 string
        /// </summary>
        /// <returns></returns>
        public string ToBase64()
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this)));
        }

        /// <summary>
        /// Returns an instance from a base64 string
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static ConnectionSettings FromBase64(string value)
        {
            // A null or empty value yields a default instance instead of an exception; invalid
            // Base64 or invalid JSON makes the decode or deserialize call throw.
            return !string.IsNullOrEmpty(value) ? JsonConvert.DeserializeObject<ConnectionSettings>(Encoding.UTF8.GetString(Convert.FromBase64String(value))) : new ConnectionSettings();
        }

        private class ConnectionSettingsConverter : JsonConverter
        {
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var settings = (ConnectionSettings)value;

                writer.WriteStartObject();
                writer.WritePropertyName(StringDecoder.dna(15980));
                // The enum is cast to int so the JSON holds a number; ReadJson casts that number
                // back through int, and it accepts any integer even if UpdateMode does not define
                // it.
                serializer.Serialize(writer, (int)settings.Kind);
                writer.WritePropertyName(StringDecoder.dna(15965));
                serializer.Serialize(writer, settings.Address);
                writer.WritePropertyName(StringDecoder.dna(15953));
                serializer.Serialize(writer, settings.Port);
                writer.WritePropertyName(StringDecoder.dna(15966));
                serializer.Serialize(writer, settings.IsEnabled);
                writer.WritePropertyName(StringDecoder.dna(15959));
                serializer.Serialize(writer, settings.Username);
                writer.WritePropertyName(StringDecoder.dna(15897));
                serializer.Serialize(writer, settings.Password);
                writer.WritePropertyName(StringDecoder.dna(15957));
                // The null-conditional operator turns a missing ExtraConfig into null, which is
                // written as a JSON null value.
                serializer.Serialize(writer, settings.ExtraConfig?.ToXml());
                writer.WritePropertyName(StringDecoder.dna(15900));
                serializer.Serialize(writer, settings.Domain);
                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var jo = JObject.Load(reader);

                // A fresh instance supplies the defaults for every key that is not found.
                var rc = new ConnectionSettings();

                // Each lookup uses a key from StringDecoder.dna; a token that cannot be cast to
                // the field's type throws and ends the whole read.
                if (jo.TryGetValue(StringDecoder.dna(15813), out var jt))
                    rc.Kind = (UpdateMode)(int)jt;
                if (jo.TryGetValue(StringDecoder.dna(15835), out jt))
                    rc.Address = (string)jt;
                if (jo.TryGetValue(StringDecoder.dna(15848), out jt))
                    rc.IsEnabled = (bool)jt;
                if (jo.TryGetValue(StringDecoder.dna(15763), out jt))
                    rc.Password = (string)jt;
                if (jo.TryGetValue(StringDecoder.dna(15750), out jt))
                    rc.Username = (string)jt;
                if (jo.TryGetValue(StringDecoder.dna(15833), out jt))
                    rc.Port = (int)jt;
                if (jo.TryGetValue(StringDecoder.dna(15784), out jt))
                {
                    // A JSON null is skipped so ExtraConfig stays null and no XML parse is
                    // attempted; any other value is parsed as XML, and malformed content throws
                    // there.
                    if(jt.Type != JTokenType.Null)
                        rc.ExtraConfig = AuthSettings.FromXml(SafeXmlDocument.FromXml((string)jt).DocumentElement);
                }
                if (jo.TryGetValue(StringDecoder.dna(15802), out jt))
                    rc.Domain = (string)jt;

                return rc;
            }

            public override bool CanConvert(Type type)
            {
                return typeof(ConnectionSettings).IsAssignableFrom(type);
            }
        }
    }
}

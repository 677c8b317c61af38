/*
 * Holds application options and packs them into one Base64 text value and back. ToBase64
 * serializes through Json.NET, which picks the nested converter named in the attribute, then UTF-8
 * encodes the JSON and Base64 encodes the bytes; FromBase64 undoes these steps in reverse order.
 * The converter writes the six fields as one JSON object under names from StringDecoder.dna. On
 * reading it starts from a fresh instance, so any key that is absent keeps its field initializer
 * value.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JsonWriter = Newtonsoft.Json.JsonWriter;

namespace Configuration
{
    /// <summary>
    /// The attribute makes JsonConvert use the nested converter for both serializing and
    /// deserializing, without any converter being passed in at the call sites.
    /// </summary>
    [JsonConverter(typeof(AppOptions.AppOptionsConverter))]
    internal sealed class AppOptions
    {
        public bool Verbose;

        /// <summary>
        /// Convert this instance to a single value
        /// </summary>
        /// <returns></returns>
        public string ToBase64()
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this)));
        }

        /// <summary>
        /// Create an instance from a single value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static AppOptions FromBase64(string value)
        {
            // A null or empty value gives a new instance with default values instead of throwing;
            // text that is not valid Base64 makes Convert.FromBase64String throw a
            // FormatException.
            return !string.IsNullOrEmpty(value) ? JsonConvert.DeserializeObject<AppOptions>(Encoding.UTF8.GetString(Convert.FromBase64String(value))) : new AppOptions();
        }

        /// <summary>
        /// These initializers also act as the fallbacks for missing keys, because ReadJson fills a
        /// new AppOptions rather than an empty object.
        /// </summary>
        public int Mode = 1;
        public bool AutoStart = true;
        public bool CheckUpdates = true;
        public int TimeoutSeconds = 30;
        public string Language = StringDecoder.dna(16238);

        private class AppOptionsConverter : JsonConverter
        {
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var options = (AppOptions)value;
                writer.WriteStartObject();
                writer.WritePropertyName(StringDecoder.dna(16190));
                serializer.Serialize(writer, options.Mode);
                writer.WritePropertyName(StringDecoder.dna(16162));
                serializer.Serialize(writer, options.AutoStart);
                writer.WritePropertyName(StringDecoder.dna(16174));
                serializer.Serialize(writer, options.CheckUpdates);
                writer.WritePropertyName(StringDecoder.dna(16149));
                serializer.Serialize(writer, options.TimeoutSeconds);
                writer.WritePropertyName(StringDecoder.dna(16186));
                serializer.Serialize(writer, options.Verbose);
                writer.WritePropertyName(StringDecoder.dna(16166));
                serializer.Serialize(writer, options.Language);
                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
                JsonSerializer serializer)
            {
                // Loading the whole object first lets each key be looked up by name, so the order
                // of properties in the input does not matter.
                var jo = JObject.Load(reader);

                var rc = new AppOptions();

                // Explicit JToken casts such as (int)jt throw when the token cannot be converted,
                // so one malformed value fails the whole read rather than falling back to the
                // default.
                if (jo.TryGetValue(StringDecoder.dna(16188), out var jt))
                    rc.Mode = (int)jt;
                if (jo.TryGetValue(StringDecoder.dna(16090), out jt))
                    rc.AutoStart = (bool)jt;
                if (jo.TryGetValue(StringDecoder.dna(16094), out jt))
                    rc.CheckUpdates = (bool)jt;
                if (jo.TryGetValue(StringDecoder.dna(16082), out jt))
                    rc.TimeoutSeconds = (int)jt;
                if (jo.TryGetValue(StringDecoder.dna(16087), out jt))
                    rc.Verbose = (bool)jt;
                if (jo.TryGetValue(StringDecoder.dna(16036), out jt))
                    rc.Language = (string)jt;

                return rc;
            }

            /// <summary>
            /// AppOptions is sealed, so this check only matches AppOptions itself.
            /// </summary>
            public override bool CanConvert(Type type)
            {
                return typeof(AppOptions).IsAssignableFrom(type);
            }
        }
    }
}

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

[JsonConverter(typeof(ConfigPayloadConverter))]
internal sealed class ConfigPayload : EventArgs
{
    private static readonly string EntriesKey = StringTable.bj(12115);
    private static readonly string EnabledKey = StringTable.bj(12154);
    public bool Enabled = true;
    /// <summary>
    /// Starts empty, not null, so serializing a new payload writes an empty array.
    /// </summary>
    public ConfigEntry[] Entries = new ConfigEntry[0];

    public string ToJson() => JsonConvert.SerializeObject((object) this);

    private class ConfigPayloadConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter a, object b, JsonSerializer c)
        {
            ConfigPayload payload = (ConfigPayload) b;
                    a.WriteStartObject();
                    a.WritePropertyName(ConfigPayload.EntriesKey);
                    c.Serialize(a, (object)payload.Entries);
                    a.WritePropertyName(ConfigPayload.EnabledKey);
                    c.Serialize(a, (object)payload.Enabled);
                    a.WriteEndObject();
        }

        public override object ReadJson(JsonReader a, Type b, object c, JsonSerializer d)
        {
          JObject jobject = JObject.Load(a);
          return (object) new ConfigPayload()
          {
            // A missing entries key makes the ToObject call throw; a missing enabled key makes the
            // bool cast throw, so both keys must be present.
            Entries = jobject[ConfigPayload.EntriesKey].ToObject<ConfigEntry[]>(),
            Enabled = (bool) jobject[ConfigPayload.EnabledKey]
          };
        }

        public override bool CanConvert(Type a) => typeof (ConfigPayload).IsAssignableFrom(a);
    }
}

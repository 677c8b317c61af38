/*
 * Holds an array of host entries plus an array of status records, and converts them to and from
 * text. Parse accepts JSON when the text starts with '{' and XML when it starts with '<'. For XML,
 * each child of the root goes through HostEntry.FromXml, and children that return null are
 * dropped. JSON goes through the nested converter, which writes entries under "positionals" and
 * writes statuses under "TrustedRanges" only when there are any.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[JsonConverter(typeof(HostSnapshot.HostSnapshotConverter))]
internal sealed class HostSnapshot : EventArgs
{
    private class HostSnapshotConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            HostSnapshot d = (HostSnapshot)value;

            writer.WritePropertyName("positionals");
            serializer.Serialize(writer, d.Entries);

            // An empty status array is left out, and ReadJson restores it as an empty array, so
            // Statuses is not null after a round trip.
            if (d.Statuses.Length > 0)
            {
                writer.WritePropertyName("TrustedRanges");
                serializer.Serialize(writer, d.Statuses);
            }

            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jsonObject = JObject.Load(reader);

            var dynamicConfig = jsonObject["positionals"];
            if (dynamicConfig == null)
            {
                // Without a positionals property, the value of the first property is read as the
                // entry array.
                dynamicConfig = jsonObject.Properties().First().Value;
            }

            var config = dynamicConfig.ToObject<HostEntry[]>();

            var result = new HostSnapshot
            {
                Entries = config,

                Statuses = jsonObject["TrustedRanges"]?.ToObject<SyncStatus[]>(),
            };

            if (result.Statuses == null)
                result.Statuses = new SyncStatus[0];

            return result;
        }
        public override bool CanConvert(Type objectType)
        {
            return typeof(HostSnapshot).IsAssignableFrom(objectType);
        }
    }

    public HostEntry[] Entries;

    /// <summary>
    /// Starts empty rather than null because the converter reads Statuses.Length when writing.
    /// </summary>
    public SyncStatus[] Statuses = new SyncStatus[0];
    public HostSnapshot() { }
    public HostSnapshot(HostEntry[] positionalArguments) {
        this.Entries = positionalArguments;
    }

    public string ToJson()
    {
        string serialized = JsonConvert.SerializeObject(this);
        return serialized;
    }

    public static HostSnapshot Parse(string config)
    {
        // Only the first character selects the format, so text with leading whitespace ends in
        // NotSupportedException.
        if (string.IsNullOrEmpty(config)) throw new ArgumentNullException(nameof(config));

        else if (config[0] == '{')
        {
            return JsonConvert.DeserializeObject<HostSnapshot>(config);
        }
        else if (config[0] == '<')
        {
            var cidrs = SafeXmlDocument.FromXml(config).RootChildNodes
                .Select(n => HostEntry.FromXml(n.OuterXml))
                .Where(c => c != null).ToArray();

            return new HostSnapshot(cidrs);
        }
        else
            throw new NotSupportedException(nameof(config) + config);
    }
}

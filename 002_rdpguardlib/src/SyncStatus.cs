/*
 * Holds a message, a set of IP ranges, two optional timestamps, a source string and an active
 * flag, and a nested converter maps each field to a fixed JSON property name. IsWithinWindow tests
 * whether an event time falls in the 1800-second window that begins at WindowStart.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[JsonConverter(typeof(SyncStatus.SyncStatusConverter))]
internal sealed class SyncStatus
{
    private class SyncStatusConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            SyncStatus o = (SyncStatus)value;
            writer.WriteStartObject();

            writer.WritePropertyName("eventIdFilter");
            writer.WriteValue(o.Message);

            writer.WritePropertyName("trusted");
            serializer.Serialize(writer, o.Ranges);

            writer.WritePropertyName("until");
            serializer.Serialize(writer, o.LastUpdate);

            writer.WritePropertyName("since");
            serializer.Serialize(writer, o.WindowStart);

            writer.WritePropertyName("version");
            writer.WriteValue(o.Source);

            writer.WritePropertyName("ignoreExisting");
            writer.WriteValue(o.IsActive);

            writer.WriteEndObject();
        }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                JObject jsonObject = JObject.Load(reader);

                // A missing property gives null for strings and timestamps, an empty array for
                // Ranges and false for IsActive, so Ranges is not null after reading.
                return new SyncStatus
                {
                    Message = (string)jsonObject["eventIdFilter"],
                    Ranges = jsonObject["trusted"]?.ToObject<IpAddressRange[]>() ?? new IpAddressRange[0],
                    LastUpdate = (DateTime?)jsonObject["until"],
                    WindowStart = (DateTime?)jsonObject["since"],
                    Source = (string)jsonObject["version"],
                    IsActive = (bool?)jsonObject["ignoreExisting"] ?? false,
                };
            }

            public override bool CanConvert(Type objectType)
            {
                // Requires the exact type; the class is sealed.
                return typeof(SyncStatus) == objectType;
            }
    }

    public string Message;
    public DateTime? LastUpdate;
    public DateTime? WindowStart;
    public string Source;
    public bool IsActive;

    /// <summary>
    /// The window is half-open. With WindowStart at 10:00, the method returns true for 10:00 and
    /// 10:29:59 and false for 10:30:00 or 09:59. A null WindowStart always returns false.
    /// </summary>
    public bool IsWithinWindow(DateTime eventOccouredAt)
    {
        if (WindowStart == null)
            return false;

        if (eventOccouredAt >= WindowStart.Value)
        {
            return eventOccouredAt - WindowStart.Value < TimeSpan.FromSeconds(1800);
        }

        return false;
    }

    /// <summary>
    /// Starts empty rather than null, matching what ReadJson produces when trusted is missing.
    /// </summary>
    public IpAddressRange[] Ranges = new IpAddressRange[0];
}

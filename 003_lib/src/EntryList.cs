/*
 * Wraps an array of job records as event data and reads it from text whose first character picks
 * the format: '{' goes through the nested JSON converter, while '<' splits an XML document into
 * root nodes, each passed as outer XML to JobRecord.a. Writing always produces a JSON object with
 * one property holding the array.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[JsonConverter(typeof(EntryList.EntryListJsonConverter))]
sealed class EntryList : EventArgs
{
    public JobRecord[] Entries;

    public EntryList(JobRecord[] entries)
    {
        this.Entries = entries;
    }

    public string ToJson()
    {
        return JsonConvert.SerializeObject(this);
    }

    public static EntryList Parse(string text)
    {
        // Null and empty text both throw before text[0] is read.
        if (string.IsNullOrEmpty(text))
            throw new ArgumentNullException(ResourceStrings.Lookup(4716));
        // Only the first character is checked, so leading whitespace ends in
        // NotSupportedException.
        if ('{' == text[0])
            return JsonConvert.DeserializeObject<EntryList>(text);
        if ('<' == text[0])
            return ParseXml(text);
        throw new NotSupportedException(ResourceStrings.Lookup(4689) + text);
    }

    private static EntryList ParseXml(string xml)
    {
        return new EntryList(SafeXmlDocument.Parse(xml).RootNodes.Select(node => JobRecord.a(node.OuterXml)).ToArray());
    }

    private class EntryListJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter jsonWriter, object value, JsonSerializer serializer)
        {
            EntryList entryList = (EntryList)value;

            jsonWriter.WriteStartObject();
            jsonWriter.WritePropertyName(ResourceStrings.Lookup(4791));
            serializer.Serialize(jsonWriter, entryList.Entries);
            jsonWriter.WriteEndObject();
        }

        public override object ReadJson(JsonReader jsonReader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jsonObject = JObject.Load(jsonReader);
            // The property name is ignored, and an empty object makes First throw
            // InvalidOperationException.
            JProperty prop = jsonObject.Properties().First();
            return new EntryList(prop.Value.ToObject<JobRecord[]>());
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(EntryList).IsAssignableFrom(objectType);
        }
    }
}

/*
 * Describes a named group of IP ranges with an optional validity window, a note and an enabled
 * flag, and controls its JSON form through a nested converter. The writer always emits all six
 * properties, nulls included, while the reader fills in defaults for whatever is missing.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[JsonConverter(typeof(IpRuleGroupConverter))]
internal sealed class IpRuleGroup
{
  /// <summary>
  /// Starts as an empty array so a new group has no ranges rather than a null list.
  /// </summary>
  public IpRange[] Addresses = new IpRange[0];
  public string Name;
  public DateTime? ValidFrom;
  public DateTime? ValidTo;
  public string Note;
  public bool Enabled;

  public IpRuleGroup()
  {
  }

  private class IpRuleGroupConverter : JsonConverter
  {
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      IpRuleGroup group = (IpRuleGroup)value;

      writer.WriteStartObject();

      writer.WritePropertyName(ResourceStrings.Lookup(58124));
      writer.WriteValue(group.Name);

      writer.WritePropertyName(ResourceStrings.Lookup(58153));
      serializer.Serialize(writer, group.Addresses);

      writer.WritePropertyName(ResourceStrings.Lookup(58115));
      serializer.Serialize(writer, group.ValidFrom);

      writer.WritePropertyName(ResourceStrings.Lookup(58221));
      serializer.Serialize(writer, group.ValidTo);

      writer.WritePropertyName(ResourceStrings.Lookup(58117));
      writer.WriteValue(group.Note);

      writer.WritePropertyName(ResourceStrings.Lookup(58230));
      writer.WriteValue(group.Enabled);

      writer.WriteEndObject();

      return;
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
      var json = JObject.Load(reader);

      var group = new IpRuleGroup
      {
        Name = (string)json[ResourceStrings.Lookup(58208)]
      };
      // A missing addresses property gives an empty array and a missing enabled flag gives false.
      // A missing name, note or date stays null.
      group.Addresses = json[ResourceStrings.Lookup(58201)]?.ToObject<IpRange[]>() ?? new IpRange[0];
      group.ValidFrom = json[ResourceStrings.Lookup(58195)]?.ToObject<DateTime?>();
      group.ValidTo = json[ResourceStrings.Lookup(58182)]?.ToObject<DateTime?>();
      group.Note = (string)json[ResourceStrings.Lookup(58297)];
      group.Enabled = (bool?)json[ResourceStrings.Lookup(58295)] ?? false;

      return group;
    }

    /// <summary>
    /// Matches only the IpRuleGroup type itself, by exact type comparison.
    /// </summary>
    public override bool CanConvert(Type objectType)
    {
      return typeof(IpRuleGroup) == objectType;
    }
  }
}

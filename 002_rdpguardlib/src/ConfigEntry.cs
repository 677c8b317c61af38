using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

[JsonConverter(typeof(ConfigEntryConverter))]
internal sealed partial class ConfigEntry
{
    public AccessFlags Mode;
    public string Name = string.Empty;
    public string Value = string.Empty;
    public static ConfigEntry Empty = new ConfigEntry();

    /// <summary>
    /// Mode is shown as its flag names, not the number that WriteJson writes.
    /// </summary>
    public Dictionary<string, object> ToDictionary() => new Dictionary<string, object>()
    {
        [StringTable.bj(11863)] = (object) this.Name,
        [StringTable.bj(11903)] = (object) this.Value,
        [StringTable.bj(11876)] = (object) this.Mode.ToFlagsString()
    };

    public override bool Equals(object a)
    {
      int num1;
      if (a == null)
        num1 = 0;
      else
        num1 = 1;
      if (num1 == 0)
        return false;
      if ((object) this == a)
        return true;
      int num2;
      if (a.GetType() != this.GetType())
        num2 = 0;
      else
        num2 = 1;
      if (num2 == 0)
        return false;
      return this.IsEqual((ConfigEntry) a);
    }

    private bool IsEqual(ConfigEntry other)
    {
      // Mode is left out of equality, so entries that differ only in Mode compare equal;
      // GetHashCode agrees by hashing only Name and Value.
      return (((!string.Equals(this.Name, other.Name) ? 1 : 0) == 0 ? 1 : 0) & (string.Equals(this.Value, other.Value) ? 1 : 0)) != 0;
    }

    public override int GetHashCode()
    {
      // FNV-style mix: the offset basis is multiplied by the prime, then each field is XORed and
      // multiplied again; a null field adds 0, and unchecked lets the products wrap.
      return unchecked(((-2128831035 * 16777619) ^ ((this.Name == null ? 0 : 1) != 0 ? this.Name.GetHashCode() : 0)) * 16777619 ^ ((this.Value == null ? 0 : 1) != 0 ? this.Value.GetHashCode() : 0));
    }

    private class ConfigEntryConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter a, object b, JsonSerializer c)
        {
            ConfigEntry entry = (ConfigEntry) b;
                    a.WriteStartObject();
                    // Property names written here come from different string-table indices than
                    // those ReadJson looks up, so a round trip works only if both tables give the
                    // same names.
                    a.WritePropertyName(StringTable.bj(11616));
                    c.Serialize(a, (object)entry.Name);
                    a.WritePropertyName(StringTable.bj(11622));
                    c.Serialize(a, (object)entry.Value);
                    a.WritePropertyName(StringTable.bj(11887));
                    c.Serialize(a, (object)entry.Mode);
                    a.WriteEndObject();
        }

        public override object ReadJson(JsonReader a, Type b, object c, JsonSerializer d)
        {
          JObject jobject = JObject.Load(a);
          return (object) new ConfigEntry()
          {
            Name = (string) jobject[StringTable.bj(11628)],
            Value = (string) jobject[StringTable.bj(11624)],
            Mode = (AccessFlags) (int) jobject[StringTable.bj(11626)]
          };
        }

        public override bool CanConvert(Type a) => typeof (ConfigEntry).IsAssignableFrom(a);
    }
}

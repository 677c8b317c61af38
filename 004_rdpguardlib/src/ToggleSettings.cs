using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

public class ToggleSettings
{
    public const string KeyFirst = "a";
    public const string KeySecond = "b";
    public const string KeyThird = "c";
    public const string KeyFourth = "d";
    public const string KeyFifth = "e";
    public const string KeySixth = "f";
    public const string KeySeventh = "g";

    /// <summary>
    /// Every flag starts true, so a new instance, or JSON read by FromJson that omits a field,
    /// leaves that option on.
    /// </summary>
    public bool FlagOne = true, FlagTwo = true, FlagThree = true, FlagFour = true, FlagFive = true, FlagSix = true, FlagSeven = true;
    public string ToJson()
    {
        // Fields are written under their own names, because this call passes no converter and
        // ToggleSettingsConverter is not applied here.
        return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }
    public static ToggleSettings FromJson(string json)
    {
        return Newtonsoft.Json.JsonConvert.DeserializeObject<ToggleSettings>(json);
    }
    public string Describe()
    {
        StringBuilder result = new StringBuilder();

        // Each format string gets one bool as its only argument, and the seven results are joined
        // with no separator, in flag order.
        result.Append(String.Format(ResourceStringTable.GetString(21431), this.FlagOne));
        result.Append(String.Format(ResourceStringTable.GetString(21400), this.FlagTwo));
        result.Append(String.Format(ResourceStringTable.GetString(21368), this.FlagThree));
        result.Append(String.Format(ResourceStringTable.GetString(21312), this.FlagFour));
        result.Append(String.Format(ResourceStringTable.GetString(21306), this.FlagFive));
        result.Append(String.Format(ResourceStringTable.GetString(21266), this.FlagSix));
        result.Append(String.Format(ResourceStringTable.GetString(21750), this.FlagSeven));

        return result.ToString();
    }
    /// <summary>
    /// Names the seven JSON properties with strings from ResourceStringTable instead of the field
    /// names.
    /// </summary>
    public class ToggleSettingsConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter _w, object _value, JsonSerializer _s)
        {
            ToggleSettings settings = (ToggleSettings)_value;

            _w.WriteStartObject();
            _w.WritePropertyName(ResourceStringTable.GetString(21720)); _s.Serialize(_w, settings.FlagOne);
            _w.WritePropertyName(ResourceStringTable.GetString(21696)); _s.Serialize(_w, settings.FlagTwo);
            _w.WritePropertyName(ResourceStringTable.GetString(21698)); _s.Serialize(_w, settings.FlagThree);

            _w.WritePropertyName(ResourceStringTable.GetString(21724)); _s.Serialize(_w, settings.FlagFour);
            _w.WritePropertyName(ResourceStringTable.GetString(21722)); _s.Serialize(_w, settings.FlagFive);
            _w.WritePropertyName(ResourceStringTable.GetString(21726)); _s.Serialize(_w, settings.FlagSix);
            _w.WritePropertyName(ResourceStringTable.GetString(21700)); _s.Serialize(_w, settings.FlagSeven);
            _w.WriteEndObject();
        }

        public override object ReadJson(JsonReader _r, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Each cast needs its key present with a boolean value; a missing key or null fails
            // instead of falling back to true.
            JObject jo = JObject.Load(_r);
            
            return new ToggleSettings()
            {
                FlagOne = (bool)jo[ResourceStringTable.GetString(21702)],
                FlagTwo = (bool)jo[ResourceStringTable.GetString(21704)],
                FlagThree = (bool)jo[ResourceStringTable.GetString(21706)],
                FlagFour = (bool)jo[ResourceStringTable.GetString(21708)],
                FlagFive = (bool)jo[ResourceStringTable.GetString(21710)],
                FlagSix = (bool)jo[ResourceStringTable.GetString(21680)],
                FlagSeven = (bool)jo[ResourceStringTable.GetString(21682)]
            };
        }

        public override bool CanConvert(Type objectType)
        {
            // Also accepts derived types, though ReadJson always returns a plain ToggleSettings.
            return typeof(ToggleSettings).IsAssignableFrom(objectType);
        }
    }
}

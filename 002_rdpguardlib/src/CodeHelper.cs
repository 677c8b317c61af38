/*
 * Holds a numbered mode plus option flags, a timeout and a label, and turns them into a Base64
 * string of UTF-8 JSON and back. The nested SettingsConverter, attached by the JsonConverter
 * attribute, writes and reads the JSON under key names taken from pRegularExpression constants
 * rather than the field names. Reading starts from a fresh instance, so any key the JSON lacks
 * keeps its field default. Describe renders the same values as indented text for display.
 */
using System;
using System.Text;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#region Plugin Parameters

[JsonConverter(typeof(CodeHelper.SettingsConverter))]
internal sealed partial class CodeHelper
{
    /// <summary>
    /// Mode picks the numbered pattern; IsModeOne and IsModeTwo test for 1 and 2, and Describe
    /// looks its display name up in IntKeyedLookup.Instance.
    /// </summary>
    public int Mode = 1;
    // Options
    public bool Compressed = true;
    public bool Logging = true;
    public bool Enabled = false;
    public int Timeout = 30;
    public string Label = "<failedlogon>";
    public bool IsModeOne { get { return Mode == 1; } }
    public bool IsModeTwo { get { return Mode == 2; } }

    #region Serialize and Deserialize
    /// <summary>
    /// JsonConvert picks up SettingsConverter from the class attribute, so the keys are the
    /// pRegularExpression constants; the JSON is then UTF-8 encoded and Base64 wrapped, the inverse
    /// of FromEncodedString.
    /// </summary>
    public string ToEncodedString()
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this)));
    }

    /// <summary>
    /// Null or empty input returns an instance with the field defaults (Mode 1, Timeout 30, Logging
    /// true, Enabled false), while text that is not valid Base64 makes Convert.FromBase64String
    /// throw.
    /// </summary>
    public static CodeHelper FromEncodedString(string encodedParams)
    {
        return string.IsNullOrEmpty(encodedParams) ? new CodeHelper() :
          JsonConvert.DeserializeObject<CodeHelper>(Encoding.UTF8.GetString(Convert.FromBase64String(encodedParams)));
    }
    #endregion

    #region Misc
    /// <summary>
    /// Output is a mode-name line followed by one tab-indented line per option, with the label line
    /// last and no trailing newline.
    /// </summary>
    public string Describe()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append("Pattern: "     + IntKeyedLookup.Instance[Mode]  + Environment.NewLine);

        sb.Append(string.Format("\tJustWarning = {0}" + Environment.NewLine, Compressed));
        sb.Append(string.Format(    "\tIgnoreCase = {0}" + Environment.NewLine, Logging));
        sb.Append(string.Format(    "\tBanMinutes = {0}" + Environment.NewLine, Timeout));
        sb.Append(string.Format(    "\tDebugMode = {0}"  + Environment.NewLine, Enabled));
        // Each newline in Label becomes the letter n, so "a\nb" prints as "anb" and the label
        // stays on one line.
        sb.Append("\tPattern = " + Label.Replace("\n", "n"));

        return sb.ToString();
    }
    #endregion

    #region Converter Class
    private class SettingsConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            CodeHelper ps = (CodeHelper)value;
            // All six fields are written every time, so a null Label comes out as a JSON null.
            writer.WriteStartObject();

            writer.WritePropertyName(pRegularExpression.cPatternAction);
            serializer.Serialize(writer, ps.Mode);
            // Options
            writer.WritePropertyName(pRegularExpression.cJustWarning);
            serializer.Serialize(writer, ps.Compressed);
            writer.WritePropertyName(pRegularExpression.cIgnoreCase);
            serializer.Serialize(writer, ps.Logging);
            writer.WritePropertyName(pRegularExpression.cBanMinutes);
            serializer.Serialize(writer, ps.Timeout);
            writer.WritePropertyName(pRegularExpression.cDebugMode);
            serializer.Serialize(writer, ps.Enabled);
            writer.WritePropertyName(pRegularExpression.cPattern);
            serializer.Serialize(writer, ps.Label);

            writer.WriteEndObject();
        }

        /// <summary>
        /// existingValue is ignored and a new instance is always returned; each key is applied only
        /// if present, so a missing key keeps its default.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type targetType, object existingValue, JsonSerializer serializer)
        {
            JObject jObj = JObject.Load(reader);
            CodeHelper ret = new CodeHelper();

            if (jObj.TryGetValue(pRegularExpression.cPatternAction, out JToken jt))
                ret.Mode = (int)jt;

            if (jObj.TryGetValue(pRegularExpression.cJustWarning, out jt))
                ret.Compressed = (bool)jt;
            if (jObj.TryGetValue(pRegularExpression.cIgnoreCase, out jt))
                ret.Logging = (bool)jt;
            if (jObj.TryGetValue(pRegularExpression.cDebugMode, out jt))
                ret.Enabled = (bool)jt;
            if (jObj.TryGetValue(pRegularExpression.cBanMinutes, out jt))
                ret.Timeout = (int)jt;

            if (jObj.TryGetValue(pRegularExpression.cPattern, out jt))
                ret.Label = (string)jt;

            return ret;
        }
        /// <summary>
        /// The class is sealed, so in practice only CodeHelper itself is accepted.
        /// </summary>
        public override bool CanConvert(Type objType)
        {
            return typeof(CodeHelper).IsAssignableFrom(objType);
        }
    }
    #endregion
}

#endregion

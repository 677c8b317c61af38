/*
 * Holds a connection profile (protocol verdict, host, port, a secure flag, user name, password,
 * path and an optional certificate rule) and turns it into a Base64 string of UTF-8 JSON and back.
 * The nested ProxyConfigConverter writes the JSON under pWinEventLog key constants. It stores the
 * enum as an int and the certificate rule as an XML string inside the JSON. Reading starts from a
 * fresh instance, so absent keys keep their defaults. Describe prints host details only for the
 * Verdict.Value2 protocol, and by default it masks the credentials.
 */
using System;
using System.Text;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#region Plugin Parameters
[JsonConverter(typeof(ProfileInfo.ProxyConfigConverter))]
internal sealed partial class ProfileInfo
{
    /// <summary>
    /// Host, port and credentials only matter when this equals Verdict.Value2; both Describe and
    /// ProfileReader skip them otherwise.
    /// </summary>
    public Verdict Protocol;
    public string Host;
    // Options
    public bool Secure;
    public string UserName;
    public string Password;
    public ValueRule Certificate;
    public string Path;
    /// <summary>
    /// 8080 is the default when no port is read; ProfileReader also uses 8080 as its setting
    /// default.
    /// </summary>
    public int Port                     = 8080;

    #region Serialize and Deserialize
    public string ToEncodedString()
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this)));
    }

    /// <summary>
    /// Null or empty input gives a default instance (Port 8080, Certificate null), while text that
    /// is not valid Base64 makes Convert.FromBase64String throw.
    /// </summary>
    public static ProfileInfo FromEncodedString(string encodedParams)
    {
        return string.IsNullOrEmpty(encodedParams) ? new ProfileInfo() :
          JsonConvert.DeserializeObject<ProfileInfo>(Encoding.UTF8.GetString(Convert.FromBase64String(encodedParams)));
    }
    #endregion

    #region Misc
    /// <summary>
    /// When hideparam is true, which is the default, UserName, Password and Path are each replaced
    /// by the StringTable.Get(7409) text; pass false to show the real values.
    /// </summary>
    public string Describe(bool hideparam = true)
    {
        StringBuilder sb = new StringBuilder();
        sb.Append("Action: " + ProxyModeNames.Instance[Protocol] + Environment.NewLine);

        // For any other Protocol the result is only the action line.
        if (Verdict.Value2 == Protocol)
        {
            sb.Append("\tReportURL      = " + Host + Environment.NewLine);
            sb.Append(string.Format("\tReportPort     = {0}" + Environment.NewLine, Port));
            // The three credential lines appear only when Secure is set; Host and Port are always
            // shown for Verdict.Value2.
            if (Secure)
            {
                sb.Append("\tReportParamName= " +
                    (true == hideparam ? StringTable.Get(7409) : UserName) + Environment.NewLine);
                sb.Append("\tReportParamPwd = " +
                    (true == hideparam ? StringTable.Get(7409) : Password) + Environment.NewLine);
                sb.Append("\tReportName     = " +
                    (true == hideparam ? StringTable.Get(7409) : Path) + Environment.NewLine);
            }
        }
        return sb.ToString();
    }
    #endregion

    #region Converter Class
    private class ProxyConfigConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            ProfileInfo ps = (ProfileInfo)value;
            writer.WriteStartObject();

            writer.WritePropertyName(pWinEventLog.cResults);
            // The enum is written as its int value, and ReadJson casts it back through int.
            serializer.Serialize(writer, (int)ps.Protocol);
            writer.WritePropertyName(pWinEventLog.cReportURL);
            serializer.Serialize(writer, ps.Host);
            writer.WritePropertyName(pWinEventLog.cReportPort);
            serializer.Serialize(writer, ps.Port);
            writer.WritePropertyName(pWinEventLog.cJustWarning);
            serializer.Serialize(writer, ps.Secure);
            writer.WritePropertyName(pWinEventLog.cReportParamName);
            serializer.Serialize(writer, ps.UserName);
            writer.WritePropertyName(pWinEventLog.cReportParamPwd);
            serializer.Serialize(writer, ps.Password);
            writer.WritePropertyName(pWinEventLog.cQueryXml);
            // An unset Certificate is written as JSON null, and ReadJson checks for that null
            // token before parsing any XML.
            serializer.Serialize(writer, ps.Certificate == null ? null : ps.Certificate.ToXml());
            writer.WritePropertyName(pWinEventLog.cReportName);
            serializer.Serialize(writer, ps.Path);

            writer.WriteEndObject();
        }

        /// <summary>
        /// existingValue is ignored; every present key overwrites the default of a new instance,
        /// and absent keys are left alone.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type targetType, object existingValue, JsonSerializer serializer)
        {
            JObject jObj = JObject.Load(reader);
            ProfileInfo ret = new ProfileInfo();

            if (jObj.TryGetValue(pWinEventLog.cResults, out JToken jt))
                ret.Protocol = (Verdict)(int)jt;

            if (jObj.TryGetValue(pWinEventLog.cReportURL, out jt))
                ret.Host = (string)jt;
            if (jObj.TryGetValue(pWinEventLog.cReportPort, out jt))
                ret.Port = (int)jt;
            if (jObj.TryGetValue(pWinEventLog.cJustWarning, out jt))
                ret.Secure = (bool)jt;
            if (jObj.TryGetValue(pWinEventLog.cReportParamName, out jt))
                ret.UserName = (string)jt;
            if (jObj.TryGetValue(pWinEventLog.cReportParamPwd, out jt))
                ret.Password = (string)jt;

            // A present but null token leaves Certificate null; otherwise the string is parsed by
            // SafeXmlDocument and its root element is handed to ValueRule.FromXml.
            if (jObj.TryGetValue(pWinEventLog.cQueryXml, out jt))
                if (JTokenType.Null != jt.Type)
                        ret.Certificate = ValueRule.FromXml(SafeXmlDocument.FromXml((string)jt).DocumentElement);

            if (jObj.TryGetValue(pWinEventLog.cReportName, out jt))
                ret.Path = (string)jt;
            return ret;
        }
        /// <summary>
        /// The class is sealed, so only ProfileInfo itself matches.
        /// </summary>
        public override bool CanConvert(Type objType)
        {
            return typeof(ProfileInfo).IsAssignableFrom(objType);
        }
    }
    #endregion
}

#endregion

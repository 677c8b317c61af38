/*
 * Remote desktop web settings with one web-access flag. Its JSON key, protocol name, server-type
 * label and summary format all come from the resource string table.
 */
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

public class RdWebSettings : EngineSettings
{
  public const string SettingsName = "RdWebSettings";
  private static readonly string WEB_ACCESS_FIELD_NAME = ResourceStringTable.GetString(21044);
  public bool WebAccessEnabled;

  public override string Protocol
  {
    get
    {
      return ResourceStringTable.GetString(21073);
    }
  }

  protected override void SerializeEngineSpeificFields(Dictionary<string, object> _dic)
  {
    _dic.Add(WEB_ACCESS_FIELD_NAME, WebAccessEnabled);
  }

  protected override void DeserializeEngineSpeificFields(JObject _jo)
  {
    JToken value;
    // A missing key keeps the current WebAccessEnabled value, which is false unless set earlier.
    // This load changes neither enabled nor Method.
    if (_jo.TryGetValue(WEB_ACCESS_FIELD_NAME, out value))
      WebAccessEnabled = (bool)value;
  }

  protected override string ServerTypeToHumanReadableString()
  {
    return ResourceStringTable.GetString(21080);
  }

  protected override void OtherDetailsToHumanReadableString(StringBuilder _sb)
  {
    _sb.Append(string.Format(ResourceStringTable.GetString(21084), WebAccessEnabled));
  }
}

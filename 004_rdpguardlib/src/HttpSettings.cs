/*
 * Stores the HTTP(S) engine's HTTPS flag and optional custom endpoint, saving them into the base
 * class's field dictionary and reading them back from a JObject.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class HttpSettings : EngineSettings
{
  public const string SettingsName = "HttpSettings";
  private const string HTTPS_FIELD_NAME = "Https";
  private const string SPECIFIC_URL_FIELD_NAME = "SpecificUrl";
  public bool UseHttps = false;
  public static readonly string defaultEndpoint = @"cgi-bin/output.cgi";
  public string CustomEndpoint = string.Empty;

  public override string Protocol
  {
    get
    {
      return "HTTP(S)";
    }
  }

  public string Endpoint
  {
    get
    {
      // The custom endpoint counts only with HTTPS on, so UseHttps false or an empty
      // CustomEndpoint both give the default CGI path.
      if (!UseHttps || string.IsNullOrEmpty(CustomEndpoint))
        return defaultEndpoint;

      return CustomEndpoint;
    }
  }

  protected override void SerializeEngineSpeificFields(Dictionary<string, object> _dic)
  {
    _dic.Add(HTTPS_FIELD_NAME, UseHttps);
    // An empty endpoint is left out, so a later load keeps the string.Empty default.
    if (!string.IsNullOrEmpty(CustomEndpoint))
      _dic.Add(SPECIFIC_URL_FIELD_NAME, CustomEndpoint);
  }

  protected override void DeserializeEngineSpeificFields(JObject _jo)
  {
    // Loading resets Method to Log and enabled to false, and a missing Https key makes the bool
    // cast throw.
    Method = MonitoringMethod.Log;
    enabled = false;
    UseHttps = (bool)_jo[HTTPS_FIELD_NAME];
    JToken url;
    if (_jo.TryGetValue(SPECIFIC_URL_FIELD_NAME, out url))
      CustomEndpoint = (string)url;
  }

  protected override string ServerTypeToHumanReadableString()
  {
    return "HTTP/HTTPS";
  }

  protected override void OtherDetailsToHumanReadableString(System.Text.StringBuilder _sb)
  {
    _sb.Append(string.Format("HTTPS: [{0}], ", UseHttps));
    if (UseHttps)
      _sb.Append("Specific URL: [" + CustomEndpoint.Replace("ALL_TEXT_IN_BRACES", "") + "], ");
  }
}

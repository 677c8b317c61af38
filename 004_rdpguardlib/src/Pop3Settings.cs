/*
 * POP3 engine settings that store the connection security type as an int under ConnectionType,
 * read it back as PopConnectionType and show it by its Pop3SecurityOptions label. The default port
 * is 110.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class Pop3Settings : EngineSettings
{
  public const string SettingsName = "Pop3Settings";
  private static readonly string CONNECTION_TYPE_FIELD_NAME = "ConnectionType";
  public PopConnectionType Security;

  public override string Protocol
  {
    get
    {
      return "POP3";
    }
  }

  public override ushort[] DefaultPorts
  {
    get
    {
      return new ushort[1] { 110 };
    }
  }

  protected override void SerializeEngineSpeificFields(Dictionary<string, object> _dic)
  {
    _dic.Add(CONNECTION_TYPE_FIELD_NAME, (int)Security);
  }

  protected override void DeserializeEngineSpeificFields(JObject _jo)
  {
    // Loading clears enabled, and a missing ConnectionType key makes the int cast throw.
    enabled = false;
    Security = (PopConnectionType)(int)_jo[CONNECTION_TYPE_FIELD_NAME];
  }

  protected override string ServerTypeToHumanReadableString()
  {
    return Pop3SecurityOptions.Instance[Security];
  }
}

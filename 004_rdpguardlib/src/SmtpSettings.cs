/*
 * SMTP engine settings that pair a connection security type, stored as an int, with a
 * ToggleSettings object saved under SmtpSalesRules. The summary shows the security label from
 * SmtpSecurityOptions and the toggle's own description, and the default port is 25.
 */
using System.Text;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

public class SmtpSettings : EngineSettings
{
  public const string SettingsName = "SmtpSettings";
  private static readonly string CONNECTION_TYPE_FIELD_NAME = "ConnectionType";
  public SmtpConnectionType Security;
  private static readonly string SALES_RULES_FIELD_NAME = "SmtpSalesRules";
  public ToggleSettings Authentication = new ToggleSettings();

  public override string Protocol
  {
    get
    {
      return "SMTP";
    }
  }

  public override ushort[] DefaultPorts
  {
    get
    {
      return new ushort[1] { 25 };
    }
  }

  protected override void SerializeEngineSpeificFields(Dictionary<string, object> _dic)
  {
    _dic.Add(SmtpSettings.CONNECTION_TYPE_FIELD_NAME, (int)Security);
    _dic.Add(SmtpSettings.SALES_RULES_FIELD_NAME, Authentication);
  }

  protected override void DeserializeEngineSpeificFields(JObject _jo)
  {
    // Loading clears enabled. A missing ConnectionType key throws on the int cast and a missing
    // SmtpSalesRules key throws at ToObject, so both keys are required.
    enabled = false;
    Security = (SmtpConnectionType)(int)_jo[SmtpSettings.CONNECTION_TYPE_FIELD_NAME];
    Authentication = _jo[SmtpSettings.SALES_RULES_FIELD_NAME].ToObject<ToggleSettings>();
  }

  protected override string ServerTypeToHumanReadableString()
  {
    return SmtpSecurityOptions.Instance[Security];
  }

  protected override void OtherDetailsToHumanReadableString(StringBuilder _sb)
  {
    _sb.Append(Authentication.Describe());
  }
}

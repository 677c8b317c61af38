/*
 * RDP engine settings: a tri-state desktop-connections flag and a listen address, saved under
 * UseCredSsp and RdpListenOn, with the default port taken from the registry through
 * RdpRegistryPort. The summary overrides the base one, returning null when disabled and adding
 * traffic-method details only when desktop connections are allowed.
 */
using System.Collections.Generic;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System.Text;

public class RdpSettings : EngineSettings
{
  public const string SettingsName = "RdpSettings";
  /// <summary>
  /// Null means never set, and then AllowDesktopConnections reads true before Windows 8 and false
  /// on Windows 8 or later.
  /// </summary>
  private bool? allowDesktopConnections;
  public string GatewayAddress = string.Empty;
  private static readonly string USECREDSSP_FIELD_NAME = "UseCredSsp";
  private static readonly string RDP_LISTEN_ON_FIELD_NAME = "RdpListenOn";

  public override string Protocol
  {
    get
    {
      return "RDP";
    }
  }

  public override ushort[] DefaultPorts
  {
    get
    {
      return new ushort[1] { RdpRegistryPort.Port };
    }
  }

  public bool AllowDesktopConnections
  {
    get
    {
      return allowDesktopConnections.GetValueOrDefault(!WindowsVersion.IsWindows8OrLater);
    }
    set
    {
      allowDesktopConnections = value;
    }
  }

  protected override void SerializeEngineSpeificFields(Dictionary<string, object> _dic)
  {
    // Saves the resolved value, so an unset flag is written as the OS-based default and becomes
    // explicit after the next load.
    _dic.Add(USECREDSSP_FIELD_NAME, AllowDesktopConnections);
    _dic.Add(RDP_LISTEN_ON_FIELD_NAME, GatewayAddress);
  }

  protected override void DeserializeEngineSpeificFields(JObject _jo)
  {
    // "UseCredSsp" is required, a missing one makes the cast throw; a missing listen address
    // reads as empty.
    AllowDesktopConnections = (bool)_jo[USECREDSSP_FIELD_NAME];
    GatewayAddress = (string)_jo[RDP_LISTEN_ON_FIELD_NAME] ?? string.Empty;
  }

  public override string ToHumanReadableString()
  {
    if (!Enabled)
      return (string)null;
    StringBuilder stringBuilder = new StringBuilder(string.Format(ResourceStringTable.GetString(20836), Enabled));
    if (GatewayAddress.Length > 0)
      stringBuilder.Append("Listen On: [" + GatewayAddress.Replace("ALL_TEXT_IN_BRACES", "") + "], ");
    stringBuilder.Append(string.Format(ResourceStringTable.GetString(20785), AllowDesktopConnections));
    if (AllowDesktopConnections)
      TrafficMonitoringMethodDetailsToHumanReadableString(stringBuilder);
    return stringBuilder.ToString();
  }
}

/*
 * SIP engine settings with nothing engine-specific to save or load. Only the protocol name, the
 * default port 5060 and the two transports, TCP and UDP, are overridden.
 */
using System.Collections.Generic;
using System.Net.Sockets;

public class SipSettings : EngineSettings
{
  public const string SettingsName = "SipSettings";

  public override string Protocol
  {
    get
    {
      return "SIP";
    }
  }

  public override ushort[] DefaultPorts
  {
    get
    {
      return new ushort[1] { 5060 };
    }
  }

  public override ProtocolType[] TransportProtocols
  {
    get
    {
      return new ProtocolType[2]
      {
        ProtocolType.Tcp,
        ProtocolType.Udp
      };
    }
  }

  /// <summary>
  /// Both hooks are empty, so only base-class fields are saved and loaded.
  /// </summary>
  protected override void SerializeEngineSpeificFields(Dictionary<string, object> _dic)
  {
  }

  protected override void DeserializeEngineSpeificFields(Newtonsoft.Json.Linq.JObject _jo)
  {
  }
}

/*
 * Settings for type index 10, defaulting to port 5060 over TCP and UDP, with no fields of its own
 * to write or read.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Net.Sockets;

sealed class SipTransport : SettingsBase
{
  public override int TypeIndex => 10;

  public override ushort[] DefaultPorts => new ushort[] { 5060 };

  public override ProtocolType[] Protocols => new ProtocolType[] { ProtocolType.Tcp, ProtocolType.Udp };

  protected override void WriteFields(Dictionary<string, object> values)
  {
  }

  protected override void ReadFields(JObject json)
  {
  }
}

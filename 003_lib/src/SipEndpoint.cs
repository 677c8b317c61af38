/// <summary>
/// Settings of the SIP protection on port 5060 over TCP and UDP
/// </summary>
internal sealed class SipEndpoint : SettingBase
{
    public override int Kind
        => 10;

    public override ushort[] Ports
    {
        // Fixed port 5060, returned as a fresh array on each read.
        get { return new ushort[] { 5060 }; }
    }

    /// <summary>
    /// Always TCP and UDP, and also a new array on each read, so a caller that changes it affects
    /// no one else.
    /// </summary>
    public System.Net.Sockets.ProtocolType[] Protocols
    {
        get
        {
            return new System.Net.Sockets.ProtocolType[]
            {
                System.Net.Sockets.ProtocolType.Tcp,
                System.Net.Sockets.ProtocolType.Udp
            };
        }
    }

    /// <summary>
    /// Nothing is stored or read, since the port and protocols are fixed.
    /// </summary>
    protected override void Serialize(System.Collections.Generic.Dictionary<string, object> json)
    {
    }

    protected override void Deserialize(Newtonsoft.Json.Linq.JObject obj)
    {
    }
}

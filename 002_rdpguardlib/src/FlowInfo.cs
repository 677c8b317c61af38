using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

/// <summary>
/// One IPv4 packet of TCP or UDP: addresses (as numbers, most significant byte first), ports, TCP
/// flags, sequence number and payload. Short names: l source address, m destination port, n source
/// port, o protocol, p SYN flag, t payload length, c() payload text, d() payload stream. SipMessageRouter
/// and SegmentReassembler read q (SYN) and s (sequence number) too; the other letters stand for other
/// fields there, so they read those by their full names.
/// </summary>
internal struct FlowInfo
{
    public uint SourceAddress;
    public uint DestinationAddress;
    public ushort SourcePort;
    public ushort DestinationPort;
    public ProtocolType Protocol;
    public bool IsSyn;
    public bool IsFin;
    public bool IsRst;
    public uint SequenceNumber;
    public byte[] Payload;

    public int PayloadLength => Payload?.Length ?? 0;

    /// <summary>
    /// A copy that keeps its own payload (the payload is already copied out of the receive buffer).
    /// </summary>
    public FlowInfo Detach() => this;

    public uint l => SourceAddress;

    public ushort m => DestinationPort;

    public ushort n => SourcePort;

    public ProtocolType o => Protocol;

    public bool p => IsSyn;

    public bool q => IsSyn;

    public uint s => SequenceNumber;

    public int t => PayloadLength;

    public string c() => Encoding.UTF8.GetString(Payload ?? new byte[0]);

    public MemoryStream d() => new MemoryStream(Payload ?? new byte[0], false);

    /// <summary>
    /// Reads an IPv4 header and the TCP or UDP header after it; false for anything else or a
    /// truncated packet.
    /// </summary>
    public static bool TryParse(byte[] buffer, int offset, int length, out FlowInfo flow)
    {
        flow = default(FlowInfo);
        if (buffer == null || length < 20 || offset + length > buffer.Length || (buffer[offset] >> 4) != 4)
        {
            return false;
        }
        int ipHeader = (buffer[offset] & 0x0f) * 4;
        int total = Math.Min(length, (buffer[offset + 2] << 8) | buffer[offset + 3]);
        if (ipHeader < 20 || total < ipHeader)
        {
            return false;
        }
        flow.Protocol = (ProtocolType)buffer[offset + 9];
        flow.SourceAddress = ReadUInt32(buffer, offset + 12);
        flow.DestinationAddress = ReadUInt32(buffer, offset + 16);
        int at = offset + ipHeader;
        int rest = total - ipHeader;
        int header;
        if (flow.Protocol == ProtocolType.Tcp)
        {
            if (rest < 20)
            {
                return false;
            }
            header = (buffer[at + 12] >> 4) * 4;
            byte flags = buffer[at + 13];
            flow.IsFin = (flags & 0x01) != 0;
            flow.IsSyn = (flags & 0x02) != 0;
            flow.IsRst = (flags & 0x04) != 0;
            flow.SequenceNumber = ReadUInt32(buffer, at + 4);
        }
        else if (flow.Protocol == ProtocolType.Udp)
        {
            if (rest < 8)
            {
                return false;
            }
            header = 8;
        }
        else
        {
            return false;
        }
        if (header > rest)
        {
            return false;
        }
        flow.SourcePort = (ushort)((buffer[at] << 8) | buffer[at + 1]);
        flow.DestinationPort = (ushort)((buffer[at + 2] << 8) | buffer[at + 3]);
        flow.Payload = new byte[rest - header];
        Buffer.BlockCopy(buffer, at + header, flow.Payload, 0, flow.Payload.Length);
        return true;
    }

    private static uint ReadUInt32(byte[] buffer, int at) =>
        ((uint)buffer[at] << 24) | ((uint)buffer[at + 1] << 16) | ((uint)buffer[at + 2] << 8) | buffer[at + 3];
}

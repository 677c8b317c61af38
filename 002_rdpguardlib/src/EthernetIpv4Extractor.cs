/*
 * Takes a captured Ethernet frame and, when it carries IPv4, parses the IP part into a FlowInfo.
 */
using System;
using System.Net.Sockets;
using PcapDotNet.Packets;
using PcapDotNet.Packets.Ethernet;

internal static class EthernetIpv4Extractor
{
	public static bool TryExtract(Packet packet, out FlowInfo flow)
	{
		flow = default(FlowInfo);
		// 14 bytes is the shortest Ethernet header: two 6-byte MAC addresses and a 2-byte type.
		if (null == packet || PcapDotNet.Packets.DataLinkKind.Ethernet != packet.DataLink.Kind || packet.Length < 14)
			return false;
        
		EthernetDatagram ethernet = packet.Ethernet;
		if (EthernetType.IpV4 != ethernet.EtherType)
			return false;
		
		// Parsing starts just past the Ethernet header and covers the rest of the frame.
		return FlowInfo.TryParse(packet.Buffer, ethernet.HeaderLength, packet.Length - ethernet.HeaderLength, out flow);
	}
}

// Stand-in for the PcapDotNet packet-capture library (WinPcap/Npcap wrapper), which no registry here
// serves. This machine has no packet-capture driver: LivePacketDevice.AllLocalMachine lists no
// device, so the capture workers find no interface and report that. Packet parses an Ethernet frame
// given as bytes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PcapDotNet.Packets
{
    public enum DataLinkKind
    {
        None = 0,
        Ethernet = 1
    }

    public struct PcapDataLink
    {
        public PcapDataLink(DataLinkKind kind)
        {
            Kind = kind;
        }

        public DataLinkKind Kind { get; }
    }

    public sealed class Packet
    {
        public Packet(byte[] data, DateTime timestamp, DataLinkKind kind)
        {
            Buffer = data;
            Timestamp = timestamp;
            DataLink = new PcapDataLink(kind);
        }

        public byte[] Buffer { get; }

        public DateTime Timestamp { get; }

        public PcapDataLink DataLink { get; }

        public int Length => Buffer.Length;

        public Ethernet.EthernetDatagram Ethernet => new Ethernet.EthernetDatagram(Buffer);
    }
}

namespace PcapDotNet.Packets.Ethernet
{
    public sealed class EthernetDatagram
    {
        private readonly byte[] buffer;

        internal EthernetDatagram(byte[] buffer)
        {
            this.buffer = buffer;
        }

        /// <summary>
        /// 14 bytes, 18 with a VLAN tag (type 0x8100).
        /// </summary>
        public int HeaderLength => buffer.Length >= 14 && buffer[12] == 0x81 && buffer[13] == 0x00 ? 18 : 14;

        public EthernetType EtherType => buffer.Length < 14 ? EthernetType.None : (EthernetType)((buffer[HeaderLength - 2] << 8) | buffer[HeaderLength - 1]);
    }

    public enum EthernetType : ushort
    {
        None = 0,
        IpV4 = 0x0800,
        IpV6 = 0x86DD
    }
}

namespace PcapDotNet.Core
{
    using PcapDotNet.Packets;

    [Flags]
    public enum PacketDeviceOpenAttributes
    {
        None = 0,
        Promiscuous = 1
    }

    public delegate void HandlePacket(Packet packet);

    public sealed class LivePacketDevice
    {
        /// <summary>
        /// No capture driver is installed here, so there is no device.
        /// </summary>
        public static ReadOnlyCollection<LivePacketDevice> AllLocalMachine => new ReadOnlyCollection<LivePacketDevice>(new List<LivePacketDevice>());

        public string Name { get; private set; }

        public string Description { get; private set; }

        public AccessFlags Attributes { get; private set; }

        public PacketCommunicator Open(int snapshotLength, PacketDeviceOpenAttributes attributes, int readTimeout)
        {
            throw new InvalidOperationException("No packet-capture driver is installed.");
        }
    }

    public abstract class PacketCommunicator : IDisposable
    {
        public abstract PcapDataLink DataLink { get; }

        public abstract void SetKernelBufferSize(int size);

        public abstract void SetKernelMinimumBytesToCopy(int size);

        public abstract void SetFilter(string filter);

        public abstract void ReceivePackets(int count, HandlePacket callback);

        public abstract void Dispose();
    }
}

// Stand-in for the PcapDotNet packet-capture library (WinPcap/Npcap wrapper), which no registry here
// serves. There is no capture driver on this machine: the one device, listed when the environment
// variable CAPTURE_STANDIN_FILE names a file, replays the packets a run writes to that file, a
// classic libpcap capture file (either byte order, micro- or nanosecond times; the link type read
// from its header, Ethernet when the file does not exist yet). An open device delivers the file's
// packets from its start and then those appended to it; a file replaced by another (a new inode)
// or cut short is read again from its start. SetFilter compiles the subset of the BPF filter
// language the capture code builds, "(tcp or udp) and [dst] port (21 or 990)": the protocols
// "tcp" and "udp", "[dst] port N", and, or and parentheses, with a bare value taking the last
// port primitive's qualifier; other text throws as a failed pcap_compile does. The filter tests the
// TCP or UDP flow the program's EthernetIpv4Extractor reads from a packet, so a packet it can't read
// never passes. Packet parses an Ethernet frame given as bytes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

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
        public Packet(byte[] data, DataLinkKind kind)
        {
            Buffer = data;
            DataLink = new PcapDataLink(kind);
        }

        public byte[] Buffer { get; }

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

        public EthernetType EtherType => buffer.Length < HeaderLength ? EthernetType.None : (EthernetType)((buffer[HeaderLength - 2] << 8) | buffer[HeaderLength - 1]);
    }

    public enum EthernetType : ushort
    {
        None = 0,
        IpV4 = 0x0800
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
        private LivePacketDevice(string file)
        {
            File = file;
            Description = "Packets replayed from " + file;
        }

        /// <summary>
        /// The replay device when CAPTURE_STANDIN_FILE is set, else none.
        /// </summary>
        public static ReadOnlyCollection<LivePacketDevice> AllLocalMachine
        {
            get
            {
                var file = Environment.GetEnvironmentVariable("CAPTURE_STANDIN_FILE");
                var devices = new List<LivePacketDevice>();
                if (!string.IsNullOrEmpty(file))
                {
                    devices.Add(new LivePacketDevice(Path.GetFullPath(file)));
                }
                return devices.AsReadOnly();
            }
        }

        public string Name => "replay0";

        public string Description { get; }

        public AccessFlags Attributes => default(AccessFlags);

        internal string File { get; }

        public PacketCommunicator Open(int snapshotLength, PacketDeviceOpenAttributes attributes, int readTimeout)
        {
            return new PacketCommunicator(File, snapshotLength, readTimeout);
        }
    }

    public sealed class PacketCommunicator : IDisposable
    {
        private readonly string path;

        private readonly int snapshotLength;

        private readonly int readTimeout;

        /// <summary>
        /// The compiled filter; null (no filter set) passes every packet.
        /// </summary>
        private Func<FlowInfo, bool> filter;

        private FileStream stream;

        private ulong inode;

        private bool swapped;

        private DataLinkKind kind = DataLinkKind.Ethernet;

        private volatile bool disposed;

        internal PacketCommunicator(string path, int snapshotLength, int readTimeout)
        {
            this.path = path;
            this.snapshotLength = snapshotLength;
            this.readTimeout = Math.Max(1, readTimeout);
            OpenFile();
            DataLink = new PcapDataLink(kind);
        }

        public PcapDataLink DataLink { get; }

        public void SetKernelBufferSize(int size)
        {
        }

        public void SetKernelMinimumBytesToCopy(int size)
        {
        }

        public void SetFilter(string filter)
        {
            this.filter = new FilterCompiler(filter).Compile();
        }

        /// <summary>
        /// Hands each packet that passes the filter to the callback, until count packets (all with
        /// count 0 or less) or until the communicator is disposed; waits for packets to be appended.
        /// </summary>
        public void ReceivePackets(int count, HandlePacket callback)
        {
            for (var received = 0; !disposed && (count <= 0 || received < count);)
            {
                var packet = Next();
                if (packet == null)
                {
                    Thread.Sleep(Math.Min(readTimeout, 100));
                }
                else if (packet.DataLink.Kind == DataLinkKind.Ethernet && (filter == null || (EthernetIpv4Extractor.TryExtract(packet, out var flow) && filter(flow))))
                {
                    callback(packet);
                    received++;
                }
            }
        }

        public void Dispose()
        {
            disposed = true;
            lock (this)
            {
                stream?.Dispose();
                stream = null;
            }
        }

        private Packet Next()
        {
            lock (this)
            {
                if (stream == null && !OpenFile())
                {
                    return null;
                }
                var start = stream.Position;
                var header = Read(16);
                if (header != null)
                {
                    var data = Read(UInt32(header, 8));
                    if (data != null)
                    {
                        return new Packet(data.Length > snapshotLength ? data.Take(snapshotLength).ToArray() : data, kind);
                    }
                }
                stream.Position = start;
                // Nothing whole to read: start again when the file was replaced or cut short.
                if (NativeLibc.LStat(path, out var status) && (status.Inode != inode || stream.Length < start))
                {
                    stream.Dispose();
                    stream = null;
                }
                return null;
            }
        }

        private bool OpenFile()
        {
            if (!NativeLibc.LStat(path, out var status))
            {
                return false;
            }
            stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            inode = status.Inode;
            var header = Read(24);
            if (header == null)
            {
                stream.Dispose();
                stream = null;
                return false;
            }
            var magic = BitConverter.ToUInt32(header, 0);
            swapped = magic == 0xd4c3b2a1 || magic == 0x4d3cb2a1;
            if (!swapped && magic != 0xa1b2c3d4 && magic != 0xa1b23c4d)
            {
                stream.Dispose();
                stream = null;
                throw new InvalidDataException(path + " is not a libpcap capture file.");
            }
            kind = UInt32(header, 20) == 1 ? DataLinkKind.Ethernet : DataLinkKind.None;
            return true;
        }

        private byte[] Read(long size)
        {
            if (stream.Length - stream.Position < size)
            {
                return null;
            }
            var data = new byte[size];
            for (var at = 0; at < size;)
            {
                at += stream.Read(data, at, (int)size - at);
            }
            return data;
        }

        private uint UInt32(byte[] data, int offset)
        {
            var value = BitConverter.ToUInt32(data, offset);
            return swapped ? (value >> 24) | ((value >> 8) & 0xff00) | ((value << 8) & 0xff0000) | (value << 24) : value;
        }
    }

    /// <summary>
    /// Compiles a filter expression into a test of a packet's flow (see the file's top comment).
    /// </summary>
    internal sealed class FilterCompiler
    {
        private readonly string text;

        private readonly List<string> tokens;

        private int position;

        /// <summary>
        /// The last port primitive's qualifier: true for "dst port", null before the first one.
        /// </summary>
        private bool? destination;

        public FilterCompiler(string text)
        {
            this.text = text ?? string.Empty;
            tokens = this.text.Replace("(", " ( ").Replace(")", " ) ").Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        private string Peek => position < tokens.Count ? tokens[position] : null;

        public Func<FlowInfo, bool> Compile()
        {
            var test = Expression();
            if (Peek != null)
            {
                throw Error();
            }
            return test;
        }

        private Func<FlowInfo, bool> Expression()
        {
            var test = Term();
            while (Peek == "or")
            {
                position++;
                var left = test;
                var right = Term();
                test = f => left(f) || right(f);
            }
            return test;
        }

        private Func<FlowInfo, bool> Term()
        {
            var test = Unary();
            while (Peek == "and")
            {
                position++;
                var left = test;
                var right = Unary();
                test = f => left(f) && right(f);
            }
            return test;
        }

        /// <summary>
        /// A parenthesized expression, a protocol, a port primitive (its value may be a
        /// parenthesized list) or a bare port value.
        /// </summary>
        private Func<FlowInfo, bool> Unary()
        {
            var token = Peek ?? throw Error();
            position++;
            if (token == "(")
            {
                var inner = Expression();
                if (Peek != ")")
                {
                    throw Error();
                }
                position++;
                return inner;
            }
            if (token == "tcp" || token == "udp")
            {
                var protocol = token == "tcp" ? ProtocolType.Tcp : ProtocolType.Udp;
                return f => f.Protocol == protocol;
            }
            if (token == "dst" || token == "port")
            {
                if (token == "dst" && tokens.ElementAtOrDefault(position++) != "port")
                {
                    throw Error();
                }
                destination = token == "dst";
                return Unary();
            }
            if (destination == null || !ushort.TryParse(token, out var port))
            {
                throw Error();
            }
            var dst = destination.Value;
            return f => (!dst && f.SourcePort == port) || f.DestinationPort == port;
        }

        private InvalidOperationException Error() =>
            new InvalidOperationException("An error has occured when compiling the filter <" + text + ">: syntax error near '" + (Peek ?? "end") + "'");
    }
}

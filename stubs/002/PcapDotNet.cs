// Stand-in for the PcapDotNet packet-capture library (WinPcap/Npcap wrapper), which no registry here
// serves. There is no capture driver on this machine: the one device, listed when the environment
// variable CAPTURE_STANDIN_FILE names a file, replays the packets a run writes to that file, a
// classic libpcap capture file (either byte order, micro- or nanosecond times; the link type read
// from its header, Ethernet when the file does not exist yet). An open device delivers the file's
// packets from its start and then those appended to it; a file replaced by another (a new inode)
// or cut short is read again from its start. SetFilter compiles the subset of the BPF filter
// language the capture code uses: "ip", "tcp", "udp", "ip proto N|\tcp|\udp", "[src|dst] port N",
// "[src|dst] host A.B.C.D", and, or, not and parentheses, with a bare value taking the qualifiers
// of the last primitive ("tcp dst port 21 or 990", "port (21 or 990)"); other text throws as a
// failed pcap_compile does. Packet parses an Ethernet frame given as bytes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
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

        public EthernetType EtherType => buffer.Length < HeaderLength ? EthernetType.None : (EthernetType)((buffer[HeaderLength - 2] << 8) | buffer[HeaderLength - 1]);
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
    using PcapDotNet.Packets.Ethernet;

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
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly string path;

        private readonly int snapshotLength;

        private readonly int readTimeout;

        private Func<byte[], bool> filter = frame => true;

        private FileStream stream;

        private ulong inode;

        private bool swapped;

        private bool nanoseconds;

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
                else if (packet.DataLink.Kind == DataLinkKind.Ethernet && filter(packet.Buffer))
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
                        var time = Epoch.AddSeconds(UInt32(header, 0)).AddTicks(nanoseconds ? UInt32(header, 4) / 100 : UInt32(header, 4) * 10L);
                        return new Packet(data.Length > snapshotLength ? data.Take(snapshotLength).ToArray() : data, time.ToLocalTime(), kind);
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
            nanoseconds = magic == 0xa1b23c4d || magic == 0x4d3cb2a1;
            if (!swapped && !nanoseconds && magic != 0xa1b2c3d4)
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
    /// Compiles a filter expression into a test of an Ethernet frame (see the file's top comment).
    /// </summary>
    internal sealed class FilterCompiler
    {
        private readonly string text;

        private readonly List<string> tokens;

        private int position;

        private string proto;

        private string direction;

        private string type;

        public FilterCompiler(string text)
        {
            this.text = text ?? string.Empty;
            tokens = this.text.Replace("(", " ( ").Replace(")", " ) ").Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        private string Peek => position < tokens.Count ? tokens[position] : null;

        public Func<byte[], bool> Compile()
        {
            if (tokens.Count == 0)
            {
                return frame => true;
            }
            var test = Expression();
            if (Peek != null)
            {
                throw Error();
            }
            return frame => Fields.TryRead(frame, out var fields) && test(fields);
        }

        private Func<Fields, bool> Expression()
        {
            var test = Term();
            while (Peek == "or" || Peek == "||")
            {
                position++;
                var left = test;
                var right = Term();
                test = f => left(f) || right(f);
            }
            return test;
        }

        private Func<Fields, bool> Term()
        {
            var test = Unary();
            while (Peek == "and" || Peek == "&&")
            {
                position++;
                var left = test;
                var right = Unary();
                test = f => left(f) && right(f);
            }
            return test;
        }

        private Func<Fields, bool> Unary()
        {
            var token = Peek ?? throw Error();
            if (token == "not" || token == "!")
            {
                position++;
                var inner = Unary();
                return f => !inner(f);
            }
            if (token == "(")
            {
                position++;
                var inner = Expression();
                if (Peek != ")")
                {
                    throw Error();
                }
                position++;
                return inner;
            }
            if (token == "ip" || token == "tcp" || token == "udp" || token == "proto" || token == "src" || token == "dst" || token == "host" || token == "port")
            {
                return Primitive();
            }
            position++;
            return Value(token);
        }

        /// <summary>
        /// Qualifiers, then a value or a parenthesized list of values; a protocol alone tests the
        /// protocol.
        /// </summary>
        private Func<Fields, bool> Primitive()
        {
            string newProto = null, newDirection = null, newType = null;
            if (Peek == "ip" || Peek == "tcp" || Peek == "udp")
            {
                newProto = tokens[position++];
            }
            if (Peek == "proto")
            {
                position++;
                newType = "proto";
            }
            else
            {
                if (Peek == "src" || Peek == "dst")
                {
                    newDirection = tokens[position++];
                }
                if (Peek == "host" || Peek == "port")
                {
                    newType = tokens[position++];
                }
            }
            if (newDirection == null && newType == null)
            {
                return ProtocolTest(newProto);
            }
            proto = newProto;
            direction = newDirection;
            type = newType ?? "host";
            if (Peek == "(")
            {
                return Unary();
            }
            var value = Peek ?? throw Error();
            position++;
            return Value(value);
        }

        private Func<Fields, bool> ProtocolTest(string name)
        {
            if (name == "ip")
            {
                return f => true;
            }
            var number = ProtocolNumber(name);
            return f => f.Protocol == number;
        }

        /// <summary>
        /// A value with the qualifiers of the last primitive.
        /// </summary>
        private Func<Fields, bool> Value(string value)
        {
            var wanted = proto == null || proto == "ip" ? -1 : ProtocolNumber(proto);
            var dir = direction;
            switch (type)
            {
                case "proto":
                    var number = ProtocolNumber(value.TrimStart('\\'));
                    return f => f.Protocol == number;
                case "port":
                    if (!ushort.TryParse(value, out var port))
                    {
                        throw Error();
                    }
                    return f => f.HasPorts && (wanted < 0 || f.Protocol == wanted) && ((dir != "dst" && f.SourcePort == port) || (dir != "src" && f.DestinationPort == port));
                case "host":
                    if (!IPAddress.TryParse(value, out var address) || address.GetAddressBytes().Length != 4)
                    {
                        throw Error();
                    }
                    var host = BitConverter.ToUInt32(address.GetAddressBytes().Reverse().ToArray(), 0);
                    return f => (wanted < 0 || f.Protocol == wanted) && ((dir != "dst" && f.Source == host) || (dir != "src" && f.Destination == host));
                default:
                    throw Error();
            }
        }

        private int ProtocolNumber(string name)
        {
            switch (name)
            {
                case "tcp":
                    return 6;
                case "udp":
                    return 17;
                default:
                    return byte.TryParse(name, out var number) ? number : throw Error();
            }
        }

        private InvalidOperationException Error() =>
            new InvalidOperationException("An error has occured when compiling the filter <" + text + ">: syntax error near '" + (Peek ?? "end") + "'");

        /// <summary>
        /// The IPv4 fields of an Ethernet frame the filters test.
        /// </summary>
        private struct Fields
        {
            public int Protocol;
            public uint Source;
            public uint Destination;
            public bool HasPorts;
            public ushort SourcePort;
            public ushort DestinationPort;

            public static bool TryRead(byte[] frame, out Fields fields)
            {
                fields = default(Fields);
                var ethernet = new EthernetDatagram(frame);
                var at = ethernet.HeaderLength;
                if (ethernet.EtherType != EthernetType.IpV4 || frame.Length < at + 20)
                {
                    return false;
                }
                fields.Protocol = frame[at + 9];
                fields.Source = Number(frame, at + 12, 4);
                fields.Destination = Number(frame, at + 16, 4);
                var transport = at + (frame[at] & 0x0f) * 4;
                fields.HasPorts = (fields.Protocol == 6 || fields.Protocol == 17) && frame.Length >= transport + 4;
                if (fields.HasPorts)
                {
                    fields.SourcePort = (ushort)Number(frame, transport, 2);
                    fields.DestinationPort = (ushort)Number(frame, transport + 2, 2);
                }
                return true;
            }

            private static uint Number(byte[] data, int at, int length)
            {
                uint value = 0;
                for (var index = 0; index < length; index++)
                {
                    value = (value << 8) | data[at + index];
                }
                return value;
            }
        }
    }
}

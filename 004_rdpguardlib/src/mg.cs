/*
 * Splits an inclusive IPv4 or IPv6 address range into CIDR-aligned IpBlock values, and also
 * supplies an XmlDocument subclass and a Sum extension for IpNumber. EnumerateRange turns both
 * endpoints into non-negative BigIntegers and hands them to SplitRange, which yields a start value
 * and a host-bit count for each block. Each pair is turned back into an address of the same
 * family, with prefix length equal to the family's bit length minus the host bits. The XML loader
 * clears XmlResolver before every load, so external resources such as DTDs are not fetched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Xml;

public static class SumExtensions
{
    /// <summary>
    /// Folds the sequence with IpNumber's + operator, starting from a zero that relies on
    /// IpNumber's implicit conversion from byte; an empty sequence returns that zero.
    /// </summary>
    public static IpNumber Sum(this IEnumerable<IpNumber> values)
    {
        IpNumber sum = (byte)0;
        foreach (IpNumber value in values)
        {
            sum += value;
        }
        return sum;
    }
}

public class XmlLoader : XmlDocument
{
    public XmlElement Root
    {
        get
        {
            return DocumentElement;
        }
    }

    /// <summary>
    /// Lazily yields every child node of the document element, including text and comment nodes,
    /// not only elements.
    /// </summary>
    public IEnumerable<XmlNode> RootNodes
    {
        get
        {
            return from node in Root.ChildNodes.Cast<XmlNode>()
                                       select node;
        }
    }

    /// <summary>
    /// Private so instances come only from the From* factories, which load content at once.
    /// </summary>
    private XmlLoader()
    {
    }

    public static XmlLoader FromFile(string path)
    {
        XmlLoader loader = new XmlLoader();
        loader.Load(path);
        return loader;
    }

    public static XmlLoader FromStream(Stream stream)
    {
        XmlLoader loader = new XmlLoader();
        loader.Load(stream);
        return loader;
    }

    public static XmlLoader FromXml(string xml)
    {
        XmlLoader loader = new XmlLoader();
        loader.LoadXml(xml);
        return loader;
    }

    /// <summary>
    /// Each Load/LoadXml override clears the resolver before delegating, so even a caller that set
    /// one cannot have external references resolved.
    /// </summary>
    public override void Load(string filename)
    {
        base.XmlResolver = null;
        base.Load(filename);
    }

    public override void Load(Stream inStream)
    {
        base.XmlResolver = null;
        base.Load(inStream);
    }

    public override void Load(TextReader txtReader)
    {
        base.XmlResolver = null;
        base.Load(txtReader);
    }

    public override void Load(XmlReader reader)
    {
        base.XmlResolver = null;
        base.Load(reader);
    }

    public override void LoadXml(string xml)
    {
        base.XmlResolver = null;
        base.LoadXml(xml);
    }
}

public class IpBlock
{
    private IPAddress address;
    private uint prefixLength;
    private uint bitLength;

    public IPAddress Address
    {
        get
        {
            return this.address;
        }
        private set
        {
            this.address = value;
        }
    }

    public uint PrefixLength
    {
        get
        {
            return this.prefixLength;
        }
        private set
        {
            this.prefixLength = value;
        }
    }

    public uint BitLength
    {
        get
        {
            return this.bitLength;
        }
        private set
        {
            this.bitLength = value;
        }
    }

    public IPAddress LastAddress
    {
        get
        {
            return IpBlock.AddToAddress(this.Address, (BigInteger.One << (int)this.HostBitCount) - 1);
        }
    }

    public uint HostBitCount
    {
        get
        {
            return this.BitLength - this.PrefixLength;
        }
    }

    public override string ToString()
    {
        return string.Format("{0}/{1}", this.Address, this.PrefixLength);
    }

    /// <summary>
    /// Drops the "/n" suffix only for a single-address block, e.g. /32 for IPv4 or /128 for IPv6.
    /// </summary>
    public string ToShortString()
    {
        if (this.PrefixLength != this.BitLength)
        {
            return this.ToString();
        }
        return string.Format("{0}", this.Address);
    }

    /// <summary>
    /// BitLength comes from the address family, so only IPv4 and IPv6 are accepted, and the prefix
    /// must lie in 0..BitLength.
    /// </summary>
    public IpBlock(IPAddress address, uint prefixLength)
    {
        this.Address = address;
        this.PrefixLength = prefixLength;
        this.BitLength = IpBlock.GetBitLength(address.AddressFamily);
        if (prefixLength > this.BitLength)
        {
            throw new ArgumentException(string.Format("Tried to get your hands on non-existent IP address {0}, non-existent prefix! Prefix length should be between [0...{1}] for this address.", prefixLength, address.AddressFamily));
        }
    }

    private static IPAddress AddToAddress(IPAddress address, BigInteger offset)
    {
        return IpBlock.FromBigInteger(IpBlock.ToBigInteger(address) + offset, address.AddressFamily);
    }

    private static uint GetBitLength(AddressFamily family)
    {
        if (AddressFamily.InterNetwork == family)
        {
            return 32u;
        }
        if (AddressFamily.InterNetworkV6 == family)
        {
            return 128u;
        }
        throw new ArgumentException(string.Format("Address family \"{0}\" is not supported, you should try and have your dad invent another network protocol! TCP/IP just doesn't cut it anymore in 2037.", family));
    }

    /// <summary>
    /// Network byte order is big-endian, but BigInteger reads little-endian two's complement, so
    /// the bytes are reversed.
    /// </summary>
    private static BigInteger ToBigInteger(IPAddress address)
    {
        byte[] addressBytes = address.GetAddressBytes();
        byte[] littleEndian = new byte[addressBytes.Length + 1];
        for (int i = 0; i < addressBytes.Length; i++)
        {
            littleEndian[i] = addressBytes[addressBytes.Length - 1 - i];
        }
        littleEndian[addressBytes.Length] = 0;
        return new BigInteger(littleEndian);
    }

    /// <summary>
    /// Writes the value's little-endian bytes into a fixed-length big-endian array, padding the
    /// high end with zeros.
    /// </summary>
    private static byte[] ToBytes(BigInteger value, uint length)
    {
        byte[] result;
        if (value.Sign < 0)
        {
            throw new ArgumentException("Attempting to convert negative number to byte array.");
        }
        byte[] valueBytes = value.ToByteArray();
        byte[] bigEndian = new byte[(int)length];
        int index = 0;
        while (index < valueBytes.Length && index < length)
        {
            bigEndian[(int)(length - 1u) - index] = valueBytes[index];
            index++;
        }
        for (uint rest = length; rest < (uint)valueBytes.Length; rest += 1u)
        {
            if (valueBytes[(int)rest] != 0)
            {
                throw new ArgumentException("Unable to fit full BigInteger value in byte array representation.");
            }
        }
        result = bigEndian;
        return result;
    }

    private static IPAddress FromBigInteger(BigInteger value, AddressFamily family)
    {
        if (AddressFamily.InterNetwork == family)
        {
            return new IPAddress(IpBlock.ToBytes(value, 4u));
        }
        if (AddressFamily.InterNetworkV6 == family)
        {
            return new IPAddress(IpBlock.ToBytes(value, 16u));
        }
        throw new ArgumentException(string.Format("Address family \"{0}\" is not supported, you should try and have your dad invent another network protocol! TCP/IP just doesn't cut it anymore in 2037.", family));
    }

    /// <summary>
    /// Yields (start, hostBits) pairs covering first..last exactly with aligned power-of-two
    /// blocks. For example, 1..6 yields (1,0), (2,1), (4,1) and (6,0), which for IPv4 are 1/32,
    /// 2/31, 4/31 and 6/32.
    /// </summary>
    private static IEnumerable<Tuple<BigInteger, uint>> SplitRange(BigInteger first, BigInteger last)
    {
        BigInteger start = first;
        // A reversed range yields nothing rather than failing.
        if (start > last)
        {
            yield break;
        }
        if (start < 0)
        {
            throw new ArgumentException();
        }
        // From here last is exclusive, so start + size <= last tests that a block fits.
        last += 1;
        BigInteger size = 1;
        uint bits = 0;
        // The upward phase grows the block size, emitting a block whenever start has that bit set,
        // so start becomes aligned to ever larger sizes.
        while (start + size <= last)
        {
            if ((start & size) != 0)
            {
                yield return new Tuple<BigInteger, uint>(start, bits);
                start = start + size;
            }
            size <<= 1;
            bits++;
        }
        // The downward phase shrinks the size again, emitting a block for each bit set in the
        // exclusive end until start reaches it.
        while (start < last)
        {
            size >>= 1;
            bits--;
            if ((last & size) != 0)
            {
                yield return new Tuple<BigInteger, uint>(start, bits);
                start = start + size;
            }
        }
    }

    /// <summary>
    /// Lazy: nothing is checked or computed until the sequence is enumerated.
    /// </summary>
    public static IEnumerable<IpBlock> EnumerateRange(IPAddress first, IPAddress last)
    {
        if (first.AddressFamily != last.AddressFamily)
        {
            throw new ArgumentException("Address range and address family mismatch, both should be let's say either IPv4 or IPv6 that sort of thing.");
        }
        AddressFamily family = first.AddressFamily;
        uint fullLength = IpBlock.GetBitLength(family);
        using (IEnumerator<Tuple<BigInteger, uint>> enumerator = IpBlock.SplitRange(IpBlock.ToBigInteger(first), IpBlock.ToBigInteger(last)).GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                Tuple<BigInteger, uint> block = enumerator.Current;
                // SplitRange counts host bits, so the prefix is the family length minus them, e.g.
                // 32 - 1 = /31.
                yield return new IpBlock(IpBlock.FromBigInteger(block.Item1, family), fullLength - block.Item2);
            }
        }
    }
}

/*
 * Models an IP network as an address plus prefix length, and splits an inclusive address range
 * into aligned power-of-two blocks that together cover exactly that range. GetNetworksInRange
 * turns both endpoints into non-negative big integers. SplitRange walks between them, yielding
 * pairs of block start and host-bit count. Each pair becomes an IpNetwork of the endpoints' family
 * whose prefix is the family's maximum minus the host bits. All of this runs lazily, as the caller
 * enumerates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Net;
using System.Net.Sockets;
internal sealed class IpNetwork
{
    public System.Net.IPAddress Address
    {
        get
        {
            return address;
        }
        private set
        {
            address = value;
        }
    }
       private System.Net.IPAddress address;
    public uint PrefixLength
    {
        get
        {
            return prefix;
        }
        private set
        {
            prefix = value;
        }
    }
       private uint prefix;
    public uint MaxPrefixLength
    {
        get
        {
            return maxPrefix;
        }
        private set
        {
            maxPrefix = value;
        }
    }
       private uint maxPrefix;
    public override string ToString()
    {
        return string.Format(StringTable.bj(49755), Address, PrefixLength)
        ;
    }
    public IpNetwork(System.Net.IPAddress networkAddress, uint prefixLength)
    {
        // The address is stored as given: host bits beyond the prefix are not cleared.
        Address = networkAddress;
        PrefixLength = prefixLength;
        // Set before the check so the error can compare against it; unsupported families already
        // throw inside GetMaxPrefixLength.
        MaxPrefixLength = GetMaxPrefixLength(networkAddress.AddressFamily);
        if (prefixLength > MaxPrefixLength)
        {
            throw new ArgumentException(string.Format(StringTable.bj(49741), prefixLength, networkAddress.AddressFamily))
            ;
        }
    }
    private static uint GetMaxPrefixLength(AddressFamily family)
    {
        if (AddressFamily.InterNetwork == family)
        {
            return 32u;
        }
        if (AddressFamily.InterNetworkV6 == family)
        {
            return 128u;
        }
        throw new ArgumentException(string.Format(StringTable.bj(53237), family))
        ;
    }
    private static BigInteger ToBigInteger(System.Net.IPAddress value)
    {
        byte[] bytes = value.GetAddressBytes()
        ;
        byte[] reversed = new byte[bytes.Length + 1];
        for (int index = 0; index < bytes.Length; index++)
        {
            reversed[index] = bytes[bytes.Length - 1 - index];
        }
        reversed[bytes.Length] = 0;
        return new BigInteger(reversed)
        ;
    }
    private static byte[] ToBytes(BigInteger value, uint length)
    {
        if (value.Sign < 0)
        {
            throw new ArgumentException(StringTable.bj(52315));
        }
        byte[] source = value.ToByteArray()
        ;
        // ToByteArray is little-endian, so bytes are copied in reverse into a fixed-length
        // big-endian array, left-padded with zeros.
        byte[] result = new byte[(int)length];
        for (int index = 0; index < length && index < source.Length; index++)
        {
            result[(int)(length - 1u) - index] = source[index];
        }
        // Bytes past the target length may only be zero sign padding; anything else means the
        // value needs more bytes than the address holds.
        for (uint f = length; f < source.Length; f++)
        {
            if (source[(int)f] != 0)
            {
                throw new ArgumentException(StringTable.bj(52320));
            }
        }
        return result;
    }
    private static System.Net.IPAddress ToAddress(BigInteger value, AddressFamily family)
    {
        if (AddressFamily.InterNetwork == family)
        {
            return new System.Net.IPAddress(ToBytes(value, 4u))
            ;
        }
        if (AddressFamily.InterNetworkV6 == family)
        {
            return new System.Net.IPAddress(ToBytes(value, 16u))
            ;
        }
        throw new ArgumentException(string.Format(StringTable.bj(52425), family))
        ;
    }
    private static IEnumerable<Tuple<BigInteger, uint>> SplitRange(BigInteger rangeStart, BigInteger rangeEnd)
    {
        if (rangeStart > rangeEnd)
        {
            yield break;
        }
        if (rangeStart < 0L)
        {
            throw new ArgumentException();
        }
        // Makes the end exclusive, so every block satisfies start + size <= end.
        rangeEnd += new BigInteger(1L);
        BigInteger step = new BigInteger(1L);
        uint bits = 0u;
        // Grows the block size, emitting a block whenever start has the current bit set, which
        // aligns start to ever larger powers of two. For 10..20, end becomes 21: this loop yields
        // (10,1) and (12,2), leaving start at 16.
        while (rangeStart + step <= rangeEnd)
        {
            if ((rangeStart & step) != 0L)
            {
                yield return new Tuple<BigInteger, uint>(rangeStart, bits);
                rangeStart += step;
            }
            step <<= 1;
            bits++;
        }
        // Shrinks the block size, emitting blocks chosen by the set bits of the exclusive end.
        // Continuing the example, it yields (16,2) and (20,0), so the blocks cover 10-11, 12-15,
        // 16-19 and 20.
        while (rangeStart < rangeEnd)
        {
            step >>= 1;
            bits--;
            if ((rangeEnd & step) != 0L)
            {
                yield return new Tuple<BigInteger, uint>(rangeStart, bits);
                rangeStart += step;
            }
        }
    }
    public static IEnumerable<IpNetwork> GetNetworksInRange(IPAddress from, IPAddress to)
    {
        {
            if (from.AddressFamily != to.AddressFamily)
            {
                throw new ArgumentException(StringTable.bj(49298));
            }
            AddressFamily h = from.AddressFamily;
            uint i = IpNetwork.GetMaxPrefixLength(h);
            // Disposing in finally releases the SplitRange iterator even when the caller stops
            // enumerating early.
            IEnumerator<System.Tuple<System.Numerics.BigInteger, uint>> j = IpNetwork.SplitRange(IpNetwork.ToBigInteger(from), IpNetwork.ToBigInteger(to)).GetEnumerator();
            try
            {
                while (j.MoveNext())
                {
                    System.Tuple<System.Numerics.BigInteger, uint> k = j.Current;
                    // Host bits become a prefix: for IPv4, a block of 2 host bits gives /30.
                    yield return new IpNetwork(IpNetwork.ToAddress(k.Item1, h), i - k.Item2);
                }
            }
            finally
            {
                if (j != null)
                {
                    j.Dispose();
                }
            }
            yield break;
        }
    }
}

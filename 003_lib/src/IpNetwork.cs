/*
 * Splits an inclusive range of IPv4 or IPv6 addresses into aligned power-of-two blocks, returned
 * as networks with a prefix length. GetNetworks turns both ends into non-negative BigIntegers with
 * ToBigInteger, GetBlocks walks the range and yields each block's start and size exponent, and
 * ToAddress turns each start back into an address. Both enumerations are lazy, so a family
 * mismatch throws only once enumeration begins.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

sealed class IpNetwork
{
    public IPAddress Address
    {
        get; private set;
    }

    public uint PrefixLength
    {
        get; private set;
    }

    public uint AddressBitLength
    {
        get; private set;
    }

    public override String ToString()
    {
        return String.Format(ResourceStrings.Lookup(61428), Address, PrefixLength);
    }

    public IpNetwork(IPAddress address, uint prefixLength)
    {
        Address = address;
        // The bit length must be known before the prefix check below, and any family other than
        // IPv4 or IPv6 throws here.
        AddressBitLength = GetAddressBitLength(address.AddressFamily);
        PrefixLength = prefixLength;

        if (prefixLength > AddressBitLength)
        {
            throw new ArgumentException(String.Format(ResourceStrings.Lookup(61422), prefixLength, address.AddressFamily));
        }
    }

    static uint GetAddressBitLength(AddressFamily family)
    {
        if (AddressFamily.InterNetwork == family)
        {
            return 32;
        }
        else if (AddressFamily.InterNetworkV6 == family)
        {
            return 128;
        }
        else
        {
            throw new ArgumentException(String.Format(ResourceStrings.Lookup(61497), family));
        }
    }

    static BigInteger ToBigInteger(IPAddress address)
    {
        byte[] result;
        int i;
        byte[] v = address.GetAddressBytes();

        result = new byte[v.Length + 1];

        for (i = 0; i < v.Length; i++)
        {
            result[i] = v[v.Length - 1 - i];
        }

        result[v.Length] = 0x00;

        return new BigInteger(result);
    }

    static byte[] ToBytes(BigInteger value, uint length)
    {
        byte[] result;
        int i;
        byte[] v = value.ToByteArray();
        uint j;

        if (value.Sign < 0)
        {
            throw new ArgumentException(ResourceStrings.Lookup(61460));
        }

        result = new byte[length];

        // ToByteArray is little-endian and may add a zero sign byte, so bytes are copied reversed
        // into the right end of the buffer.
        for (i = 0; i < length && i < v.Length; i++)
        {
            result[length - 1 - i] = v[i];
        }

        // Any nonzero byte past the requested length means the value does not fit in that many
        // bytes.
        for (j = length; j < v.Length; j++)
        {
            if (0x00 != v[j])
            {
                throw new ArgumentException(ResourceStrings.Lookup(61524));
            }
        }

        return result;
    }

    static IPAddress ToAddress(BigInteger value, AddressFamily family)
    {
        if (AddressFamily.InterNetwork == family)
        {
            return new IPAddress(ToBytes(value, 4));
        }
        else if (AddressFamily.InterNetworkV6 == family)
        {
            return new IPAddress(ToBytes(value, 16));
        }
        else
        {
            throw new ArgumentException(String.Format(ResourceStrings.Lookup(61601), family));
        }
    }

    static IEnumerable<Tuple<BigInteger, uint>> GetBlocks(BigInteger start, BigInteger end)
    {
        if (start <= end)
        {
            BigInteger blockSize = 1;
            uint i = 0;

            if (0 > start)
            {
                throw new ArgumentException();
            }

            // The end becomes exclusive, so block sums can be compared against it directly.
            end += 1;

            // Climbing phase: a set bit in start means start is aligned only to this size, so a
            // block of 2^i is emitted. For 10..13, it emits (10, 1) and start becomes 12.
            while (start + blockSize <= end)
            {
                if ((start & blockSize) != 0)
                {
                    yield return Tuple.Create(start, i);
                    start += blockSize;
                }

                blockSize <<= 1;
                ++i;
            }

            // Descending phase: the set bits of the exclusive end give the remaining blocks. For
            // 10..13 the end is 14, so (12, 1) is emitted.
            while (start < end)
            {
                blockSize >>= 1;
                i -= 1;

                if ((end & blockSize) != 0)
                {
                    yield return Tuple.Create(start, i);
                    start += blockSize;
                }
            }
        }

        yield break;
    }

    public static IEnumerable<IpNetwork> GetNetworks(IPAddress first, IPAddress last)
    {
        if (first.AddressFamily != last.AddressFamily)
        {
            throw new ArgumentException(ResourceStrings.Lookup(61572));
        }

        AddressFamily family = first.AddressFamily;
        uint bitLength = IpNetwork.GetAddressBitLength(family);

        foreach (Tuple<BigInteger, uint> i in GetBlocks(IpNetwork.ToBigInteger(first), IpNetwork.ToBigInteger(last)))
        {
            // A block of 2^i addresses needs a prefix of bit length minus i, so an IPv4 block of 2
            // is /31.
            yield return new IpNetwork(IpNetwork.ToAddress(i.Item1, family), bitLength - i.Item2);
        }

        yield break;
    }
}

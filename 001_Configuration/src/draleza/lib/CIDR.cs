/*
 * Models an IPv4 or IPv6 network as a starting address plus a prefix length, and splits an
 * inclusive address range into the fewest aligned CIDR blocks. Addresses become non-negative
 * BigIntegers for arithmetic and are turned back into fixed-size byte arrays afterwards.
 * EnumerateCidrs feeds both ends of a range to MinimallyEnclosingAlignedRanges and turns each
 * (start, exponent) pair into a CIDR.
 */
using Configuration;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Numerics;

namespace draleza.lib
{
    internal sealed class CIDR
    {
        public IPAddress NetworkAddress { get; private set; }
        public uint PrefixLength { get; private set; }
        public uint AddressBits { get; private set; }

        public IPAddress LastAddress
        {
            get { return IPAddressAdd(NetworkAddress, (new BigInteger(1) << (int)HostBitCount) - 1); }
        }

        public uint HostBitCount
        {
            get { return (AddressBits - PrefixLength); }
        }

        public override string ToString()
        {
            return string.Format(StringDecoder.dna(9760), NetworkAddress, PrefixLength);
        }

        public CIDR(IPAddress prefix, uint prefixLength)
        {
            this.NetworkAddress = prefix;
            this.PrefixLength = prefixLength;
            this.AddressBits = GetAddressBits(prefix.AddressFamily);

            // Only the upper bound needs checking because the length is unsigned; 0 is accepted
            // and covers the whole address space.
            if (prefixLength > this.AddressBits)
                throw new ArgumentException(string.Format(StringDecoder.dna(9678), prefixLength, prefix.AddressFamily));
        }

        private static IPAddress IPAddressAdd(IPAddress a, BigInteger b)
        {
            return ToIPAddress(ToBigInteger(a) + b, a.AddressFamily);
        }

        private static uint GetAddressBits(AddressFamily addressFamily)
        {
            if (AddressFamily.InterNetwork == addressFamily)
                return 32;
            else if (AddressFamily.InterNetworkV6 == addressFamily)
                return 128;
            else
                throw new ArgumentException(string.Format(StringDecoder.dna(9282), addressFamily));
        }

        private static BigInteger ToBigInteger(IPAddress address)
        {
            byte[] addressBytes = address.GetAddressBytes();
            // GetAddressBytes is big-endian while the BigInteger constructor reads little-endian
            // two's complement, so the bytes are reversed and a trailing zero byte keeps a high
            // top bit from making the value negative.
            byte[] littleEndianAddressBytes = new byte[addressBytes.Length + 1];
            for (int index = 0; index < addressBytes.Length; ++index)
                littleEndianAddressBytes[index] = addressBytes[addressBytes.Length - 1 - index];

            littleEndianAddressBytes[addressBytes.Length] = 0;
            return new BigInteger(littleEndianAddressBytes);
        }

        private static byte[] ToFixedSizeByteArray(BigInteger integer, uint size)
        {
            if (integer.Sign < 0)
                throw new ArgumentException(StringDecoder.dna(9262));

            // ToByteArray is little-endian and may add a zero sign byte; copying it reversed into
            // the tail of the buffer gives big-endian bytes, zero-padded on the left.
            byte[] integerBytes = integer.ToByteArray();
            byte[] fixedSizeBytes = new byte[size];
            for (int i = 0; i < size && i < integerBytes.Length; ++i)
                fixedSizeBytes[size - 1 - i] = integerBytes[i];

            for (uint i = size; i < integerBytes.Length; ++i)
                if (0 != integerBytes[i])
                    throw new ArgumentException(StringDecoder.dna(22757));

            return fixedSizeBytes;
        }

        private static IPAddress ToIPAddress(BigInteger value, AddressFamily addressFamily)
        {
            if (AddressFamily.InterNetwork == addressFamily)
                return new IPAddress(ToFixedSizeByteArray(value, 4));
            else if (AddressFamily.InterNetworkV6 == addressFamily)
                return new IPAddress(ToFixedSizeByteArray(value, 16));
            else
                throw new ArgumentException(string.Format(StringDecoder.dna(22516), addressFamily));
        }

        /// <summary>
        /// Yields (start, exponent) pairs of aligned 2^exponent blocks covering low..high
        /// inclusive. The argument checks run lazily, when enumeration begins.
        /// </summary>
        private static IEnumerable<Tuple<BigInteger, uint>> MinimallyEnclosingAlignedRanges(BigInteger low, BigInteger high)
        {
            if (low > high)
                yield break;

            if (low < 0)
                throw new ArgumentException();

            // Makes high exclusive so block ends compare directly against it.
            high += 1;
            BigInteger largestPowerOf2 = 1;
            uint largestPowerOf2Exponent = 0;
            // Rising phase: each set bit k of low emits a 2^k block and clears that bit, aligning
            // low to 2^(k+1), until the next block would pass high.
            while (low + largestPowerOf2 <= high)
            {
                if ((low & largestPowerOf2) != 0)
                {
                    yield return new Tuple<BigInteger, uint>(low, largestPowerOf2Exponent);
                    low += largestPowerOf2;
                }

                largestPowerOf2 <<= 1;
                ++largestPowerOf2Exponent;
            }

            // Falling phase: takes the set bits of high from the top down. For low 1 and high 6
            // the blocks are 1, 2–3, 4–5 and 6.
            while (low < high)
            {
                largestPowerOf2 >>= 1;
                --largestPowerOf2Exponent;
                if ((high & largestPowerOf2) != 0)
                {
                    yield return new Tuple<BigInteger, uint>(low, largestPowerOf2Exponent);
                    low += largestPowerOf2;
                }
            }
        }

        public static IEnumerable<CIDR> EnumerateCidrs(IPAddress firstIPAddress, IPAddress lastIPAddress)
        {
            // Like every check in this iterator, this throws only once enumeration starts.
            if (firstIPAddress.AddressFamily != lastIPAddress.AddressFamily)
                throw new ArgumentException(StringDecoder.dna(12803));

            AddressFamily addressFamily = firstIPAddress.AddressFamily;
            uint addressBits = GetAddressBits(addressFamily);
            foreach (var subnet in CIDR.MinimallyEnclosingAlignedRanges(ToBigInteger(firstIPAddress), ToBigInteger(lastIPAddress)))
                yield return new CIDR(ToIPAddress(subnet.Item1, addressFamily), addressBits - subnet.Item2);
        }
    }
}

using System;
using System.Net;
using System.Linq;

/// <summary>
/// Uint to ipaddress mapping class
/// </summary>
public static class IpAddressConverter
{
    /// <summary>
    /// Converts a IPAddress to an IpNumber
    /// </summary>
    /// <param name="_ip">IpAddress to convert</param>
    /// <returns></returns>
    public static IpNumber ToIpNumber(IPAddress _ip)
    {
        // Address bytes come in network order; reversing them puts the least significant byte
        // first for BitConverter on little-endian hosts.
        return FromBytes(_ip.GetAddressBytes().Reverse().ToArray());
    }

    /// <summary>
    /// Converts an byte[] to an IpNumber
    /// </summary>
    /// <param name="_bytes">byte[] to convert</param>
    /// <returns>Converted byte[] as an IpNumber</returns>
    public static IpNumber FromBytes(byte[] _bytes)
    {
        // The first four bytes are always read, so an input shorter than four bytes throws.
        uint value0 = BitConverter.ToUInt32(_bytes, 0), value1 = 0, value2 = 0, value3 = 0;
        // Only arrays longer than four bytes fill the upper words, treated as a 16-byte IPv6
        // value.
        if (_bytes.Length > 4)
        {
            value1 = BitConverter.ToUInt32(_bytes, 4);
            value2 = BitConverter.ToUInt32(_bytes, 8);
            value3 = BitConverter.ToUInt32(_bytes, 12);
        }
        IpNumber result;
        IpNumber.TryCreateIpv6(out result, value0, value1, value2, value3);
        return result;
    }

    /// <summary>
    /// Converts an ip address to a uint
    /// </summary>
    /// <param name="_ip">IpAddress to convert</param>
    /// <returns>Converted ip value</returns>
    public static uint ToUInt32(IPAddress _ip)
    {
        return BitConverter.ToUInt32(_ip.GetAddressBytes().Reverse().ToArray(), 0);
    }

    /// <summary>
    /// Resolves an IpNumber back to an ip address
    /// </summary>
    /// <param name="_ip">Number to resolve</param>
    /// <param name="_ipv6">Whether or not it has ipv6</param>
    /// <returns>Resolved ip address</returns>
    public static IPAddress ToIpAddress(IpNumber _ip, bool? _ipv6 = null)
    {
        byte[] bytes;

        var ipv6 = (_ipv6 != null) && _ipv6.Value;
        // A number with bits above 32 is written as IPv6 even when the flag is false; the flag
        // only forces IPv6 for small values.
        if (ipv6 || _ip.Value2 != 0 || _ip.Value1 > uint.MaxValue)
        {
            bytes = new byte[16];
            Array.Copy(BitConverter.GetBytes(_ip.Value1), 0, bytes, 0, 8);
            Array.Copy(BitConverter.GetBytes(_ip.Value2), 0, bytes, 8, 8);
        }
        else
        {
            bytes = new byte[4];
            // The cast drops the upper 32 bits, which are known to be zero on this branch.
            Array.Copy(BitConverter.GetBytes((uint)_ip.Value1), 0, bytes, 0, 4);
        }

        // Reversal turns the least-significant-first bytes into network order; on a big-endian
        // host no reversal occurs.
        if (BitConverter.IsLittleEndian) bytes = bytes.Reverse().ToArray();
        return new IPAddress(bytes);
    }

    /// <summary>
    /// Converts a uint to a IPAddress
    /// </summary>
    /// <param name="_ip">Int32 to convert</param>
    /// <returns>Converted IPAddress</returns>
    public static IPAddress FromUInt32(uint _ip)
    {
        return new IPAddress(BitConverter.GetBytes(_ip).Reverse().ToArray());
    }

    /// <summary>
    /// Converts an IpNumber to a string
    /// </summary>
    /// <param name="_value">IpNumber to convert</param>
    public static string ToAddressString(IpNumber _value)
    {
        // No flag is passed, so small IPv6 numbers come out as IPv4 text.
        return ToIpAddress(_value).ToString();
    }

    /// <summary>
    /// Converts an Int32 to a string
    /// </summary>
    /// <param name="_value">Int32 to convert</param>
    public static string UIntToAddressString(uint _value)
    {
        return FromUInt32(_value).ToString();
    }
}

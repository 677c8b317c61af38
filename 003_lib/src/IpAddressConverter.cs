using System;
using System.Linq;
using System.Net;

/// <summary>
/// Utilities for converting IP addresses into numeric values and back
/// </summary>
public static class IpAddressConverter
{
    /// <summary>
    /// IPAddress to IpNumber conversion.
    /// </summary>
    /// <param name="ip"></param>
    public static IpNumber ToIpNumber(IPAddress ip)
    {
        // The address bytes are in network order and are reversed so that FromBytes receives the
        // least significant byte first.
        return FromBytes(ip.GetAddressBytes().Reverse().ToArray());
    }
    /// <summary>
    /// Byte array (least significant byte first) to IpNumber conversion.
    /// </summary>
    /// <param name="bytes"></param>
    public static IpNumber FromBytes(byte[] bytes)
    {
        UInt32 low = 0, bl = 0, bh = 0, high = 0;

        // At least 4 bytes are needed. Any length above 4 reads 16 bytes and throws if fewer are
        // present.
        low = BitConverter.ToUInt32(bytes, 0);

        if (bytes.Length > 4)
        {
            bl = BitConverter.ToUInt32(bytes, 4);
            bh = BitConverter.ToUInt32(bytes, 8);
            high = BitConverter.ToUInt32(bytes, 12);
        }

        // The four 32-bit words are passed from least to most significant.
        return new IpNumber(low, bl, bh, high);
    }

    public static uint ToUInt32(IPAddress ip)
    {
        return BitConverter.ToUInt32(ip.GetAddressBytes().Reverse().ToArray(), 0);
    }

    /// <summary>
    /// IpNumber to IPAddress conversion method. If ipv6 is null, the function
    /// detects what type of value does the IpNumber variable stores.
    /// </summary>
    /// <param name="variable"></param>
    /// <param name="ipv6"></param>
    public static IPAddress ToIPAddress(IpNumber variable, bool? ipv6 = null)
    {
        byte[] ipBytes;
        bool checkIPv6 = ipv6 != null && ipv6.Value;

        // A value that fits in 32 bits becomes IPv4 unless IPv6 is forced. For example, the IPv6
        // address "::1" would come out as 0.0.0.1.
        if (variable.Low <= uint.MaxValue && variable.High == 0 && !checkIPv6)
        {
            ipBytes = new byte[4];
            Array.Copy(BitConverter.GetBytes((uint)variable.Low), 0, ipBytes, 0, 4);
        }
        else
        {
            ipBytes = new byte[16];
            Array.Copy(BitConverter.GetBytes(variable.Low), 0, ipBytes, 0, 8);
            Array.Copy(BitConverter.GetBytes(variable.High), 0, ipBytes, 8, 8);
        }

        // BitConverter writes the least significant byte first on little-endian machines.
        // IPAddress needs network order, so the bytes are reversed.
        if (System.BitConverter.IsLittleEndian)
            Array.Reverse(ipBytes);

        return new IPAddress(ipBytes);
    }

    public static IPAddress FromUInt32(uint variable)
    {
        // The reversal assumes a little-endian machine; unlike ToIPAddress, there is no
        // IsLittleEndian check here.
        return new IPAddress(BitConverter.GetBytes(variable).Reverse().ToArray());
    }

    /// <summary>
    /// Converts an IP address value into a string.
    /// </summary>
    /// <param name="variable"></param>
    /// <returns></returns>
    public static String ToIPAddressString(IpNumber variable)
    {
        return ToIPAddress(variable).ToString();
    }

    public static String UInt32ToString(uint variable)
    {
        return FromUInt32(variable).ToString();
    }
}

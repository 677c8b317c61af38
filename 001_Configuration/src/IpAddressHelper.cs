using System;
using System.Linq;
using System.Net;
using draleza.lib;

namespace Configuration
{
    public static class IpAddressHelper
    {
        // Summary:
        //     IP address to integer representation
        //
        // Parameters:
        //   ipAddress:
        //     The ip_address.
        public static SortKey ToAddressValue(IPAddress ipAddress)
        {
            return ToAddressValue(ipAddress.GetAddressBytes().Reverse().ToArray());
        }

        // Summary:
        //     IP address to integer representation
        //
        // Parameters:
        //   ipAddress:
        //     The ip_address.
        public static SortKey ToAddressValue(byte[] ipAddress)
        {
            uint bytesA = 0, bytesB = 0, bytesC = 0, bytesD = 0;

            // At least four bytes are required. Sixteen-byte input is read as four 32-bit words,
            // lowest word first.
            bytesA = BitConverter.ToUInt32(ipAddress, 0);

            if (ipAddress.Length > 4)
            {
                bytesB = BitConverter.ToUInt32(ipAddress, 4);
                bytesC = BitConverter.ToUInt32(ipAddress, 8);
                bytesD = BitConverter.ToUInt32(ipAddress, 12);
            }

            SortKey.k(out var result, bytesA, bytesB, bytesC, bytesD);
            return result;
        }

        //
        // Summary:
        //     To IPv4 number
        //
        // Parameters:
        //   address:
        //     The ip_address.
        public static uint ToUInt32(IPAddress address)
        {
            var bytes = address.GetAddressBytes().Reverse().ToArray();
            return BitConverter.ToUInt32(bytes, 0);
        }


        // Summary:
        //     IP number to ip address
        //
        // Parameters:
        //   ipNumber:
        //     The ip_number.
        public static IPAddress GetIpAddress(SortKey ipNumber, bool? asIpv6 = null)
        {
            // When the flag is null or false, values that fit in 32 bits come out as IPv4. When it
            // is true, 16 bytes are always produced, so both ends of an IPv6 span format alike.
            var convertExtendIpv4ToIpv6 = asIpv6.HasValue && asIpv6.Value;

            byte[] bytes;

            if (ipNumber.cd == 0 && ipNumber.cc <= uint.MaxValue && !convertExtendIpv4ToIpv6)
            {
                bytes = new byte[4];

                Array.Copy(BitConverter.GetBytes((uint)ipNumber.cc), 0, bytes, 0, 4);
            }
            else
            {
                bytes = new byte[16];

                Array.Copy(BitConverter.GetBytes(ipNumber.cc), 0, bytes, 0, 8);
                Array.Copy(BitConverter.GetBytes(ipNumber.cd), 0, bytes, 8, 8);
            }

            // BitConverter yields host order. Reversing it on little-endian hosts gives the
            // network order that the IPAddress constructor expects.
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes);

            return new IPAddress(bytes);
        }

        // Summary:
        //     IPv4 number to ip address
        //
        // Parameters:
        //   ipNumber:
        //     The ip_number.
        public static IPAddress GetIpAddress(uint ipNumber)
        {
            // The bytes are reversed into network order, which matches BitConverter's
            // little-endian output.
            return new IPAddress(BitConverter.GetBytes(ipNumber).Reverse().ToArray());
        }

        // Summary:
        //     IP address to string
        //
        // Parameters:
        //   ipNumber:
        //     The ip_number.
        public static string ToAddressString(SortKey ipNumber)
        {
            // No IPv6 flag is passed, so values that fit in 32 bits are printed as IPv4.
            return GetIpAddress(ipNumber).ToString();
        }

        // Summary:
        //     IP address to string
        //
        // Parameters:
        //   ipNumber:
        //     The ip_number.
        public static string ToAddressString(uint ipNumber)
        {
            return GetIpAddress(ipNumber).ToString();
        }
    }
}

namespace Configuration;

using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

public static class NetworkAddresses
{
    public static readonly IpRange[] PrivateRanges;

    public static readonly IpRange[] ReservedRanges;

    private static readonly object localAddressesLock;

    private static IpRange[] localAddresses;

    private static readonly object interfaceAddressesLock;

    private static IpRange[] interfaceAddresses;

    public static bool IsPublicAddress(IpRange range)
    {
        // A range with no addresses is never public.
        return range.HasAddresses && !IsReservedAddress(range);
    }

    public static IpRange[] AllRanges
    {
        get
        {
            // A new array on every read.
            return ReservedRanges.Concat(PrivateRanges).ToArray();
        }
    }

    public static bool IsReservedAddress(IpRange range)
    {
        // IPv4 ranges are checked against ReservedRanges only, and IPv6 ranges against
        // PrivateRanges only.
        if (!range.UsesIPv6)
        {
            return IsInReservedRanges(range);
        }
        return IsInPrivateRanges(range);
    }

    private static bool IsInPrivateRanges(IpRange range)
    {
        return PrivateRanges.Any(candidate => candidate.Contains(range));
    }

    private static bool IsInReservedRanges(IpRange range)
    {
        return ReservedRanges.Any(candidate => candidate.Contains(range));
    }

    public static bool IsLocalAddress(IpRange range)
    {
        object obj = localAddressesLock;
        bool lockTaken = false;
        try
        {
            Monitor.Enter(obj, ref lockTaken);
            // Lazy one-time build under the lock; both the null check and the assignment must stay
            // inside it, or two callers could each build the list.
            if (localAddresses == null)
            {
                // IPv6 addresses are rebuilt from their bytes, which leaves out the scope id, so
                // the copy matches a plain IpRange of the same address; IPv4 addresses are used as
                // they are.
                localAddresses = new[]
                {
                    IPAddress.Any,
                    IPAddress.Broadcast,
                    IPAddress.Loopback,
                    IPAddress.None,
                    IPAddress.IPv6Any,
                    IPAddress.IPv6Loopback,
                    IPAddress.IPv6None
                }.Concat(from networkInterface in NetworkInterface.GetAllNetworkInterfaces()
                select networkInterface.GetIPProperties().UnicastAddresses into addresses
                from information in addresses
                where AddressFamily.InterNetwork == information.Address.AddressFamily || AddressFamily.InterNetworkV6 == information.Address.AddressFamily
                select AddressFamily.InterNetwork != information.Address.AddressFamily ? new IPAddress(information.Address.GetAddressBytes()) : information.Address).Select(address => new IpRange(address)).ToArray();
            }
            // Only exact matches against single-address ranges count; a range that merely overlaps
            // a local address is not local.
            return localAddresses.Contains(range);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(obj);
            }
        }
    }

    public static IpRange[] InterfaceUnicastAddresses
    {
        get
        {
            object obj = interfaceAddressesLock;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(obj, ref lockTaken);
                // Built once per process; interfaces that come up or change later are not
                // reflected.
                if (interfaceAddresses == null)
                {
                    interfaceAddresses = (from networkInterface in NetworkInterface.GetAllNetworkInterfaces()
                    where NetworkInterfaceType.Loopback != networkInterface.NetworkInterfaceType && OperationalStatus.Up == networkInterface.OperationalStatus
                    select networkInterface.GetIPProperties().UnicastAddresses into addresses
                    from information in addresses
                    where AddressFamily.InterNetwork == information.Address.AddressFamily
                    select new IpRange(information.Address)).ToArray();
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(obj);
                }
            }
            // The cached array is returned as it is, so callers share one instance and any change
            // to its elements is seen by every caller.
            return interfaceAddresses;
        }
    }

    public static IPAddress RandomAddress
    {
        get
        {
            IPAddress ipAddress = IPAddress.Parse(StringDecoder.dna(12847));
            IPAddress ipAddress2 = IPAddress.Parse(StringDecoder.dna(12837));
            uint num = IpAddressHelper.ToUInt32(ipAddress);
            uint num2 = IpAddressHelper.ToUInt32(ipAddress2);
            // Random.Next takes an exclusive upper bound, hence the +1 so the end address can be
            // picked too. The uint-to-int casts only keep their order when both ends fall on the
            // same side of 2^31.
            return IpAddressHelper.GetIpAddress((uint)new Random().Next((int)num, (int)num2 + 1));
        }
    }

    static NetworkAddresses()
    {
        PrivateRanges = new[]
        {
            StringDecoder.dna(12853),
            StringDecoder.dna(12773),
            StringDecoder.dna(12711),
            StringDecoder.dna(12668),
            StringDecoder.dna(12661),
            StringDecoder.dna(12545),
            StringDecoder.dna(12562),
            StringDecoder.dna(12602),
            StringDecoder.dna(12482),
            StringDecoder.dna(12499),
            StringDecoder.dna(9144)
        }.Select(entry => IpRange.Parse(entry)).ToArray();
        ReservedRanges = new[]
        {
            StringDecoder.dna(8956),
            StringDecoder.dna(8769),
            StringDecoder.dna(8796),
            StringDecoder.dna(8718),
            StringDecoder.dna(8730),
            StringDecoder.dna(8725),
            StringDecoder.dna(8743),
            StringDecoder.dna(8641),
            StringDecoder.dna(8658),
            StringDecoder.dna(8685),
            StringDecoder.dna(8700),
            StringDecoder.dna(8590),
            StringDecoder.dna(8606),
            StringDecoder.dna(8617),
            StringDecoder.dna(8613),
            StringDecoder.dna(8625)
        }.Select(entry => IpRange.Parse(entry)).ToArray();
        // The locks are created after the range tables. They are in place before any member runs,
        // because the static constructor finishes first.
        localAddressesLock = new object();
        interfaceAddressesLock = new object();
    }
}

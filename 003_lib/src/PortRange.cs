/*
 * Holds an inclusive range of 16-bit port numbers and builds sorted range arrays from port lists
 * and PortSet selections. FromPorts drops zeros and duplicates and makes one single-port range
 * each. Complement produces the gaps left between excluded ports across 1 to 65535. Equality
 * compares both ends, and both operators delegate to Equals.
 */
using rdpguard.lib;
using System;
using System.Collections.Generic;
using System.Linq;

public struct PortRange : IEquatable<PortRange>
{
    public ushort Start;
    public ushort End;

    public bool IsSingle => Start == End;

    /// <summary>
    /// Unlike the two-argument form, this one does not validate, so port 0 is accepted here.
    /// </summary>
    public PortRange(ushort port)
    {
        Start = port;
        End = port;
    }

    public PortRange(ushort start, ushort end)
    {
        // Both ends must be nonzero and in order: (80, 80) is accepted, while (90, 80) and (0, 10)
        // throw.
        if (start != 0 && end != 0 && start <= end)
        {
            Start = start;
            End = end;
        }
        else
            throw new ArgumentOutOfRangeException();
    }

    public static PortRange[] FromPorts(ushort[] ports)
    {
        if (ports == null || ports.Length == 0)
            return new PortRange[] { };
        else
            return ports.Where(port => port != 0).Distinct().OrderBy(port => port).Select(port => new PortRange(port)).ToArray();
    }

    /// <summary>
    /// Gives null for mode AllPorts and for any unhandled mode, but an empty array when SelectedOnly
    /// has no ports.
    /// </summary>
    public static PortRange[] FromPortSet(PortSet portSet)
    {
        var ports = portSet ?? new PortSet();
        if (ports.Mode == PortsMode.AllPorts)
            return null;
        if (PortsMode.SelectedOnly == ports.Mode)
            return FromPorts(ports.Ports);
        else if (PortsMode.AllExceptSelected == ports.Mode)
            return Complement(ports.Ports);
        else
            return null;
    }

    private static PortRange[] Complement(ushort[] excluded)
    {
        // next is an int so it can reach 65536 after port 65535 is excluded without wrapping
        // around.
        int next = 1;
        ushort current;
        int index = 0;
        var ports = (excluded ?? new ushort[] { }).Where(port => port != 0).Distinct().OrderBy(port => port).ToArray();
        // With no nonzero excluded ports this returns null rather than one range from 1 to 65535.
        if (!(ports.Any()))
            return null;
        var ranges = new List<PortRange>();
        while (index < ports.Length)
        {
            current = ports[index];
            // Trace with excluded {80, 443}: it adds 1 to 79, then 81 to 442, and the tail step
            // adds 444 to 65535. Adjacent exclusions such as 80 and 81 add nothing between them,
            // because next already equals current.
            if (next < current)
                ranges.Add(new PortRange((ushort)next, (ushort)(current - 1)));
            next = current + 1;
            ++index;
        }

        {
            // If 65535 is excluded, next is 65536 and no tail range is added.
            if (next <= ushort.MaxValue)
                ranges.Add(new PortRange((ushort)next, (ushort)ushort.MaxValue));
            return ranges.ToArray();
        }
    }

    public bool Equals(PortRange other)
    {
        return Start == other.Start && End == other.End;
    }

    public override bool Equals(object other)
    {
        return other is PortRange && Equals((PortRange)other);
    }

    public override int GetHashCode()
    {
        // Start fills the upper 16 bits and End the lower 16 bits, so distinct ranges get distinct
        // hashes.
        return (Start << 16) ^ End;
    }

    public static bool operator ==(PortRange _v1, PortRange _v2)
    {
        return _v1.Equals(_v2);
    }

    public static bool operator !=(PortRange _v1, PortRange _v2)
    {
        return !_v1.Equals(_v2);
    }
}

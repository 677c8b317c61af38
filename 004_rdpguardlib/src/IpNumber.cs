using System;

/// <summary>
/// An unsigned 128-bit number holding an IPv4 or IPv6 address: Value1 is the low and Value2 the
/// high 64 bits.
/// </summary>
public struct IpNumber : IComparable<IpNumber>
{
    public readonly ulong Value1;
    public readonly ulong Value2;

    public IpNumber(ulong value)
    {
        Value1 = value;
        Value2 = 0;
    }

    private IpNumber(ulong low, ulong high)
    {
        Value1 = low;
        Value2 = high;
    }

    public static bool TryCreate(out IpNumber result, ulong low, ulong high)
    {
        result = new IpNumber(low, high);
        return true;
    }

    /// <summary>
    /// Builds the number from four 32-bit words, least significant first.
    /// </summary>
    public static bool TryCreateIpv6(out IpNumber result, uint value0, uint value1, uint value2, uint value3)
    {
        return TryCreate(out result, value0 | (ulong)value1 << 32, value2 | (ulong)value3 << 32);
    }

    public static implicit operator IpNumber(byte value) => new IpNumber(value);

    public static implicit operator IpNumber(int value) => new IpNumber((ulong)value);

    public static implicit operator IpNumber(uint value) => new IpNumber(value);

    public static IpNumber operator +(IpNumber left, IpNumber right)
    {
        ulong low = unchecked(left.Value1 + right.Value1);
        ulong carry = low < left.Value1 ? 1UL : 0UL;
        return new IpNumber(low, unchecked(left.Value2 + right.Value2 + carry));
    }

    public static IpNumber operator -(IpNumber left, IpNumber right)
    {
        ulong borrow = left.Value1 < right.Value1 ? 1UL : 0UL;
        return new IpNumber(unchecked(left.Value1 - right.Value1), unchecked(left.Value2 - right.Value2 - borrow));
    }

    public int CompareTo(IpNumber other)
    {
        return Value2 != other.Value2 ? Value2.CompareTo(other.Value2) : Value1.CompareTo(other.Value1);
    }

    public static bool operator ==(IpNumber left, IpNumber right) => left.CompareTo(right) == 0;

    public static bool operator !=(IpNumber left, IpNumber right) => left.CompareTo(right) != 0;

    public static bool operator <(IpNumber left, IpNumber right) => left.CompareTo(right) < 0;

    public static bool operator >(IpNumber left, IpNumber right) => left.CompareTo(right) > 0;

    public static bool operator <=(IpNumber left, IpNumber right) => left.CompareTo(right) <= 0;

    public static bool operator >=(IpNumber left, IpNumber right) => left.CompareTo(right) >= 0;

    public override bool Equals(object obj) => obj is IpNumber other && this == other;

    public override int GetHashCode() => Value1.GetHashCode() ^ Value2.GetHashCode() * 31;

    public override string ToString()
    {
        return Value2 == 0 ? Value1.ToString() : ((System.Numerics.BigInteger)Value2 << 64 | Value1).ToString();
    }
}

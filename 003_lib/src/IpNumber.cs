using System;

/// <summary>
/// An IPv4 or IPv6 address as an unsigned 128-bit number: Low holds bits 0-63, High bits 64-127.
/// </summary>
public struct IpNumber : IComparable<IpNumber>, IEquatable<IpNumber>
{
	public readonly ulong Low;

	public readonly ulong High;

	public IpNumber(ulong low, ulong high)
	{
		Low = low;
		High = high;
	}

	public IpNumber(ulong value) : this(value, 0)
	{
	}

	/// <summary>
	/// Four 32-bit parts, least significant first.
	/// </summary>
	public IpNumber(uint part0, uint part1, uint part2, uint part3) : this(part0 | (ulong)part1 << 32, part2 | (ulong)part3 << 32)
	{
	}

	public static implicit operator IpNumber(ulong value) => new IpNumber(value);

	public static implicit operator IpNumber(uint value) => new IpNumber(value);

	public static implicit operator IpNumber(int value) => new IpNumber((ulong)value);

	public static IpNumber operator +(IpNumber a, IpNumber b)
	{
		ulong low = unchecked(a.Low + b.Low);
		return new IpNumber(low, unchecked(a.High + b.High + (low < a.Low ? 1ul : 0ul)));
	}

	public static IpNumber operator -(IpNumber a, IpNumber b)
	{
		return new IpNumber(unchecked(a.Low - b.Low), unchecked(a.High - b.High - (a.Low < b.Low ? 1ul : 0ul)));
	}

	public int CompareTo(IpNumber other)
	{
		return High != other.High ? High.CompareTo(other.High) : Low.CompareTo(other.Low);
	}

	public bool Equals(IpNumber other) => Low == other.Low && High == other.High;

	public override bool Equals(object obj) => obj is IpNumber other && Equals(other);

	public override int GetHashCode() => Low.GetHashCode() ^ (High.GetHashCode() * 397);

	public static bool operator ==(IpNumber a, IpNumber b) => a.Equals(b);
	public static bool operator !=(IpNumber a, IpNumber b) => !a.Equals(b);
	public static bool operator <(IpNumber a, IpNumber b) => a.CompareTo(b) < 0;
	public static bool operator >(IpNumber a, IpNumber b) => a.CompareTo(b) > 0;
	public static bool operator <=(IpNumber a, IpNumber b) => a.CompareTo(b) <= 0;
	public static bool operator >=(IpNumber a, IpNumber b) => a.CompareTo(b) >= 0;

	public override string ToString()
	{
		return High == 0 ? Low.ToString() : ((System.Numerics.BigInteger)High * ulong.MaxValue + High + Low).ToString();
	}
}

/// <summary>
/// Two IPv4 address values, the low and high end of a range.
/// </summary>
public struct RangeBounds
{
	public uint low;

	public uint high;
}

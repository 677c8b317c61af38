using System;

/// <summary>
/// Unsigned 128-bit number (an IPv4 or IPv6 address as a number): High and Low are its upper and
/// lower 64 bits.
/// </summary>
public struct ClientInfo : IComparable<ClientInfo>, IEquatable<ClientInfo>
{
    public ulong High;

    public ulong Low;

    public ClientInfo(ulong high, ulong low)
    {
        High = high;
        Low = low;
    }

    public ClientInfo(long value)
    {
        High = 0;
        Low = (ulong)value;
    }

    /// <summary>
    /// The lowest 64 bits.
    /// </summary>
    public ulong dx_ => Low;

    public ulong Value => Low;

    public static void FromParts(out ClientInfo value, ulong low, ulong high) => value = new ClientInfo(high, low);

    /// <summary>
    /// Builds the number from four 32-bit words, least significant first.
    /// </summary>
    public static void FromWords(out ClientInfo value, uint n0, uint n1, uint h0, uint h1) =>
        value = new ClientInfo(((ulong)h1 << 32) | h0, ((ulong)n1 << 32) | n0);

    public static implicit operator ClientInfo(ulong value) => new ClientInfo(0, value);

    public static ClientInfo operator +(ClientInfo a, ClientInfo b)
    {
        var low = unchecked(a.Low + b.Low);
        return new ClientInfo(unchecked(a.High + b.High + (low < a.Low ? 1UL : 0UL)), low);
    }

    public static ClientInfo operator -(ClientInfo a, ClientInfo b)
    {
        var low = unchecked(a.Low - b.Low);
        return new ClientInfo(unchecked(a.High - b.High - (a.Low < b.Low ? 1UL : 0UL)), low);
    }

    public int CompareTo(ClientInfo other) => High != other.High ? High.CompareTo(other.High) : Low.CompareTo(other.Low);

    public bool Equals(ClientInfo other) => High == other.High && Low == other.Low;

    public override bool Equals(object obj) => obj is ClientInfo other && Equals(other);

    public override int GetHashCode() => High.GetHashCode() * 31 ^ Low.GetHashCode();

    public static bool operator ==(ClientInfo a, ClientInfo b) => a.Equals(b);

    public static bool operator !=(ClientInfo a, ClientInfo b) => !a.Equals(b);

    public static bool operator <(ClientInfo a, ClientInfo b) => a.CompareTo(b) < 0;

    public static bool operator >(ClientInfo a, ClientInfo b) => a.CompareTo(b) > 0;

    public static bool operator <=(ClientInfo a, ClientInfo b) => a.CompareTo(b) <= 0;

    public static bool operator >=(ClientInfo a, ClientInfo b) => a.CompareTo(b) >= 0;

    public override string ToString() => High == 0 ? Low.ToString() : new System.Numerics.BigInteger(High) * (System.Numerics.BigInteger.One << 64) + Low + string.Empty;
}

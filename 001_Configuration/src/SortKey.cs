using System;

namespace Configuration
{
    /// <summary>
    /// Unsigned 128-bit number of an IPv4 or IPv6 address: cc holds the low 64 bits, cd the high 64.
    /// Used for range bounds, address counts and ordering.
    /// </summary>
    public struct SortKey : IComparable<SortKey>, IComparable, IEquatable<SortKey>
    {
        public ulong cc;

        public ulong cd;

        public SortKey(ulong value)
        {
            cc = value;
            cd = 0;
        }

        public static void k(out SortKey result, ulong low, ulong high)
        {
            result.cc = low;
            result.cd = high;
        }

        /// <summary>
        /// Four 32-bit words, lowest first.
        /// </summary>
        public static void k(out SortKey result, uint a, uint b, uint c, uint d)
        {
            k(out result, a | ((ulong)b << 32), c | ((ulong)d << 32));
        }

        public static implicit operator SortKey(ulong value) => new SortKey(value);

        public static SortKey operator +(SortKey a, SortKey b)
        {
            ulong low = unchecked(a.cc + b.cc);
            k(out var result, low, unchecked(a.cd + b.cd + (low < a.cc ? 1ul : 0ul)));
            return result;
        }

        public static SortKey operator -(SortKey a, SortKey b)
        {
            ulong low = unchecked(a.cc - b.cc);
            k(out var result, low, unchecked(a.cd - b.cd - (a.cc < b.cc ? 1ul : 0ul)));
            return result;
        }

        public int CompareTo(SortKey other) => cd != other.cd ? cd.CompareTo(other.cd) : cc.CompareTo(other.cc);

        public int CompareTo(object obj) => obj is SortKey other ? CompareTo(other) : 1;

        public bool Equals(SortKey other) => cc == other.cc && cd == other.cd;

        public override bool Equals(object obj) => obj is SortKey other && Equals(other);

        public override int GetHashCode() => cc.GetHashCode() ^ (cd.GetHashCode() * 31);

        public static bool operator ==(SortKey a, SortKey b) => a.Equals(b);

        public static bool operator !=(SortKey a, SortKey b) => !a.Equals(b);

        public static bool operator <(SortKey a, SortKey b) => a.CompareTo(b) < 0;

        public static bool operator >(SortKey a, SortKey b) => a.CompareTo(b) > 0;

        public static bool operator <=(SortKey a, SortKey b) => a.CompareTo(b) <= 0;

        public static bool operator >=(SortKey a, SortKey b) => a.CompareTo(b) >= 0;

        public override string ToString() => ToBigInteger().ToString();

        /// <summary>
        /// The number in a numeric format, such as "N0".
        /// </summary>
        public string l(string format) => ToBigInteger().ToString(format);

        private System.Numerics.BigInteger ToBigInteger() => ((System.Numerics.BigInteger)cd << 64) + cc;
    }
}

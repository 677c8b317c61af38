/*
 * Models inclusive IP address ranges as pairs of 128-bit ClientInfo numbers. It parses single
 * addresses, CIDR blocks and dash ranges into them, prints them back, and carries them through
 * JSON as four 64-bit parts. IpAddressConverter is the bridge both ways: an address becomes a
 * number by reversing its network-order bytes into little-endian words, and a number becomes an
 * address again, IPv4 when it fits in 32 bits. RangeSubtractor works on those numbers to cut
 * excluded ranges out of others. The remaining helpers stand alone: UTC date text, recursive
 * dictionary printing, XML attribute reading with fallbacks, and a lazily built singleton of entry
 * kind names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

/// <summary>
/// Describes a continuous range of IP addresses, for example:
/// 10.0.0.0/24 -> [10.0.0.0 - 10.0.0.255]
/// -------
/// 10.0.0.5/32 -> [10.0.0.5 - 10.0.0.5]
/// -------
/// 10.0.0.0-10.0.0.20 -> [10.0.0.0 - 10.0.0.20]
/// -------
/// 10.0.0.20 -> [10.0.0.20 - 10.0.0.20]
/// </summary>
[JsonConverter(typeof(IpAddressRange.IpAddressRangeJsonConverter))]
public class IpAddressRange
{
    /// <summary>
    /// Lower bound as a 128-bit number; IPv4 addresses occupy only its low 32 bits.
    /// </summary>
    private ClientInfo mFirst;
    /// <summary>
    /// Upper bound, held at zero when the range is a single address, which is what IsRange and both
    /// printers test.
    /// </summary>
    private ClientInfo mLast;
    /// <summary>
    /// Set only by SetRange and not serialized; ReadJson gets it back by going through the
    /// constructor.
    /// </summary>
    private byte mMask;

    /// <summary>
    /// Each access builds a fresh instance through the private constructor with both bounds at
    /// their defaults, so compare results with == or IsEqualTo rather than by reference.
    /// </summary>
    public static IpAddressRange Empty => new IpAddressRange();

    /// <summary>
    /// First IP address, inclusive
    /// </summary>
    public ClientInfo Start
    {
        get => mFirst;
        private set => mFirst = value;
    }

    /// <summary>
    /// Last IP address, inclusive; zero for a single address
    /// </summary>
    public ClientInfo End
    {
        get => mLast;
        private set => mLast = value;
    }

    /// <summary>
    /// The family is judged from the numbers alone: any bound above 32 bits makes the whole range
    /// IPv6, so both ends print in the same family.
    /// </summary>
    public bool IsIPv6 => Start.High > 0 || Start.Low > uint.MaxValue || End.High > 0 || End.Low > uint.MaxValue;

    public bool IsRange => End > 0;

    /// <summary>
    /// Needs a nonzero start and either a single address or a strictly rising pair; SetRange keeps
    /// a reversed pair as given, and this reports it as invalid.
    /// </summary>
    public bool IsValid => Start > 0 && (0 == End || End > Start);

    /// <summary>
    /// Returns the number of IP addresses in this instance
    /// </summary>
    public ClientInfo AddressCount => !IsRange ? (ClientInfo)(byte)1 : End - Start + 1ul;

    /// <summary>
    /// Returns the prefix length of the first network within this range.
    /// </summary>
    public byte PrefixLength
    {
        get => mMask;
        private set => mMask = value;
    }

    private IpAddressRange() {}

    public IpAddressRange(IPAddress _ip)
        : this(IpAddressConverter.ConvertToUint128(_ip), (ClientInfo)(byte)0)
    { }

    /// <summary>
    /// Both source bounds pass through uint, so they are taken as 32-bit values.
    /// </summary>
    public IpAddressRange(ItemSource _source)
        : this((ClientInfo)(uint)_source.Start, (ClientInfo)(uint)_source.End)
    { }

    public IpAddressRange(uint _ip)
        : this(new ClientInfo((long)_ip), (ClientInfo)(byte)0)
    { }

    public IpAddressRange(uint _first, uint _last)
        : this(new ClientInfo((long)_first), new ClientInfo((long)_last))
    { }

    public IpAddressRange(IPAddress _first, IPAddress _last)
        : this(IpAddressConverter.ConvertToUint128(_first), IpAddressConverter.ConvertToUint128(_last))
    {
    }

    public IpAddressRange(ClientInfo _first, ClientInfo _last)
    {
        SetRange(_first, _last);
    }


    /// <summary>
    /// Every public constructor ends here, so this is the one place where the End-zero rule is
    /// applied and PrefixLength derived.
    /// </summary>
    private void SetRange(ClientInfo _first, ClientInfo _last)
    {
        Start = _first;
        // Equal bounds collapse to End zero; a caller passing zero as last gets the same
        // single-address form.
        End = (_first == _last) ? (ClientInfo)(byte)0 : _last;

        if (!IsRange)
            return;

        // A reversed pair keeps its End but gets prefix 0 and no network lookup.
        if (End <= Start)
        {
            PrefixLength = 0;
            return;
        }

        // prefix length of the first network within the interval
        IpNetwork network = IpNetwork.GetNetworksInRange(IpAddressConverter.ConvertToAddress(Start, IsIPv6), IpAddressConverter.ConvertToAddress(End, IsIPv6)).FirstOrDefault();
        PrefixLength = (byte)(network?.PrefixLength ?? 0);
    }

    /// <summary>
    /// Only the other range's Start is tested against this range's bounds; its End is not compared.
    /// </summary>
    public bool Includes(IpAddressRange other)
    {
        // A single-address range stores End 0, so its Start is the upper bound.
        return other.Start >= Start && other.Start <= (IsRange ? End : Start);
    }

    /// <summary>
    /// Demands the exact runtime type, then compares Start and End only; PrefixLength follows from
    /// them.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj == null)
            return false;

        if (ReferenceEquals(this, obj))
            return true;

        if (obj.GetType() != GetType())
            return false;

        return HasSameBounds((IpAddressRange)obj);
    }

    /// <summary>
    /// Backs the == operator; a null argument gives false instead of throwing.
    /// </summary>
    public bool IsEqualTo(IpAddressRange other)
    {
        if (ReferenceEquals(other, null))
            return false;

        if (ReferenceEquals(this, other))
            return true;

        return HasSameBounds(other);
    }

    private bool HasSameBounds(IpAddressRange other)
    {
        return Start == other.Start && End == other.End;
    }


    /// <summary>
    /// Mixes the hash codes of Start and End with fixed multipliers and XOR, wrapping on overflow;
    /// it reads the same two fields as HasSameBounds, so equal ranges hash alike.
    /// </summary>
    public override int GetHashCode() => unchecked(((int)(2166136261 * 16777619) ^ Start.GetHashCode()) * 16777619 ^ End.GetHashCode());

    /// <summary>
    /// Two nulls are equal; a null on only one side is not.
    /// </summary>
    public static bool operator ==(IpAddressRange _set1, IpAddressRange _set2)
    {
        if (!ReferenceEquals(_set1, null))
            return _set1.IsEqualTo(_set2);

        return ReferenceEquals(_set2, null);
    }

    public static bool operator !=(IpAddressRange _set1, IpAddressRange _set2)
    {
        return !(_set1 == _set2);
    }

    /// <summary>
    /// Both directions go through IpAddressRangeJsonConverter, named in the class attribute.
    /// </summary>
    public string ToJson() => JsonConvert.SerializeObject(this);
    public static IpAddressRange FromJson(string _json) => JsonConvert.DeserializeObject<IpAddressRange>(_json);

    public override string ToString() => ToCidrString();

    /// <summary>
    /// For a single address End is zero and last goes unused; only the start address is printed,
    /// otherwise "first-last".
    /// </summary>
    public string ToRangeString()
    {
        IPAddress first = IpAddressConverter.ConvertToAddress(Start, IsIPv6);
        IPAddress last = IpAddressConverter.ConvertToAddress(End, IsIPv6);

        if (!IsRange)
            return string.Format($"{first}");

        return string.Format($"{first}-{last}");
    }

    /// <summary>
    /// The suffix is the prefix of the first network SetRange found, so the text covers the whole
    /// range only when the range is exactly one CIDR block.
    /// </summary>
    public string ToCidrString()
    {
        IPAddress first = IpAddressConverter.ConvertToAddress(Start, IsIPv6);

        if (!IsRange)
            return string.Format($"{first}");

        return string.Format($"{first}/{PrefixLength}");
    }

    /// <summary>
    /// Tries to parse the given range expression. Returns Empty on invalid input.
    /// </summary>
    /// <param name="_expression"></param>
    /// <returns></returns>
    public static IpAddressRange Parse(string _expression)
    {
        if (string.IsNullOrWhiteSpace(_expression))
            return Empty;

        string expression = _expression.Trim();
        IPAddress first, last;

        // CIDR expression
        if (TryParseCidrExpression(expression, out first, out last))
            return new IpAddressRange(first, last);
        // Range expression
        if (TryParseRangeExpression(expression, out first, out last))
            return new IpAddressRange(first, last);
        // IPv4 or IPv6
        if (IPAddress.TryParse(expression, out first))
            return new IpAddressRange(first);

        return Empty;
    }

    /// <summary>
    /// Builds the network mask from the prefix and returns the lowest and highest addresses of the
    /// block, so host bits in the given address are dropped.
    /// </summary>
    private static bool TryParseCidrExpression(string _ipCidrString, out IPAddress _first, out IPAddress _last)
    {
        _first = _last = null;

        // parse CIDR string
        if (string.IsNullOrWhiteSpace(_ipCidrString))
            return false;

        var parts = _ipCidrString.Trim().Split(new char[] { '/' });
        if (parts.Length != 2)
            return false;

        string firstAddress = parts[0].Trim();
        string cidrMask = parts[1].Trim();

        if (!IPAddress.TryParse(firstAddress, out _first) || !int.TryParse(cidrMask, out int cidr))
            return false;

        byte[] bytes = _first.GetAddressBytes();
        // Four bytes mean IPv4 and 32 bits; any other length is treated as 128 bits.
        int ipLength = bytes.Length == 4 ? 32 : 128;

        if (cidr < 0 || cidr > ipLength)
            return false;

        // determine subnet mask
        var subnetMask = new byte[bytes.Length];
        // Whole mask bytes are 255 and one partial byte holds the leftover high bits. Example: /22
        // gives two full bytes and 6 bits, so byte 2 is 255 shifted left by 2, truncated to 252.
        int cidrByteCount = cidr / 8;
        int cidrBitDiff = cidr % 8;
        int index = 0;

        while (index < cidrByteCount)
        {
            subnetMask[index] = 255;
            index++;
        }

        // A prefix that is a multiple of 8 has no partial byte, which also keeps /32 and /128 from
        // indexing past the array.
        if (cidrBitDiff > 0)
            subnetMask[cidrByteCount] = (byte)(255 << (8 - cidrBitDiff));

        // combine bytes
        byte[] firstBytes = new byte[bytes.Length];
        var lastBytes = new byte[bytes.Length];
        index = 0;

        while (index < bytes.Length)
        {
            firstBytes[index] = (byte)(bytes[index] & subnetMask[index]);
            lastBytes[index] = (byte)(bytes[index] | ~subnetMask[index]);
            index++;
        }

        _first = new IPAddress(firstBytes);
        _last = new IPAddress(lastBytes);
        return true;
    }


    /// <summary>
    /// Accepts exactly one dash with an address on each side, both of one family and not
    /// descending; equal ends pass and later collapse to a single address.
    /// </summary>
    private static bool TryParseRangeExpression(string _range, out IPAddress _first, out IPAddress _last)
    {
        _first = _last = null;

        // parse range string
        if (string.IsNullOrWhiteSpace(_range))
            return false;

        var parts = _range.Trim().Split(new char[] { '-' });
        if (parts.Length != 2)
            return false;

        string firstAddress = parts[0].Trim();
        string lastAddress = parts[1].Trim();

        if (!IPAddress.TryParse(firstAddress, out _first))
            return false;
        if (!IPAddress.TryParse(lastAddress, out _last))
            return false;

        if (_first.AddressFamily != _last.AddressFamily)
            return false;

        // Compared as 128-bit numbers, so the order check works the same for IPv4 and IPv6.
        ClientInfo first = IpAddressConverter.ConvertToUint128(_first);
        return IpAddressConverter.ConvertToUint128(_last) >= first;
    }

    /// <summary>
    /// Takes the host of the expression read as a URL as a single address; otherwise parses the expression itself.
    /// </summary>
    /// <param name="_expression"></param>
    /// <returns></returns>
    public static IpAddressRange ParseFromUrl(string _expression)
    {
        // The expression gets a StringTable prefix before URI parsing; only a host that parses as
        // an IP address is used, and any other outcome falls back to Parse on the unprefixed text.
        if (Uri.TryCreate(StringTable.Get(41521) + _expression, UriKind.Absolute, out Uri uri))
        {
            if (IPAddress.TryParse(uri.Host, out IPAddress address))
                return new IpAddressRange(address);
        }

        return Parse(_expression);
    }


    /// <summary>
    /// To JSON converter
    /// </summary>
    private class IpAddressRangeJsonConverter : JsonConverter
    {
        /// <summary>
        /// Writes {"set":[start low, start high, end low, end high]}; End stays zero for a single
        /// address and PrefixLength is not written.
        /// </summary>
        public override void WriteJson(JsonWriter _writer, object value, JsonSerializer _serializer)
        {
            IpAddressRange set = (IpAddressRange)value;

            _writer.WriteStartObject();
            _writer.WritePropertyName("set");
            _serializer.Serialize(_writer, new[] { set.Start.Low, set.Start.High, set.End.Low, set.End.High });
            _writer.WriteEndObject();
        }

        /// <summary>
        /// Reads the first property whatever its name and expects four unsigned numbers in
        /// WriteJson's order; the constructor then reapplies the End-zero rule and recomputes
        /// PrefixLength.
        /// </summary>
        public override object ReadJson(JsonReader _reader, Type _type, object _existingValue, JsonSerializer _serializer)
        {
            JToken array = JObject.Load(_reader).Properties().First().Value;

            ClientInfo.FromParts(out ClientInfo first, (ulong)array[0], (ulong)array[1]);
            ClientInfo.FromParts(out ClientInfo last, (ulong)array[2], (ulong)array[3]);

            return new IpAddressRange(first, last);
        }

        public override bool CanConvert(Type _type) => typeof(IpAddressRange).IsAssignableFrom(_type);
    }
}

internal static class RangeSubtractor
{
    /// <summary>
    /// Removes the excluded ranges from each of the given ranges and returns the remaining pieces.
    /// </summary>
    public static IpAddressRange[] SubtractRanges(IpAddressRange[] _ranges, IpAddressRange[] _excluded)
    {
        // Pieces are added per input range in input order, zero or more for each.
        var result = new List<IpAddressRange>();

        foreach (IpAddressRange range in _ranges)
        {
            ClientInfo first = range.Start;
            // A single-address range stores End zero, so its upper bound is its start; excluded
            // ranges are widened the same way below.
            ClientInfo last = 0 == range.End ? first : range.End;

            // first only moves upward and pieces are added at once, so excluded ranges apply in
            // array order and remove every excluded span when sorted by Start. Example: 10-100
            // minus 20-30 and 50-60 yields 10-19, 31-49 and 61-100.
            foreach (IpAddressRange excluded in _excluded)
            {
                ClientInfo excludedFirst = excluded.Start;
                ClientInfo excludedLast = 0 == excluded.End ? excludedFirst : excluded.End;

                if (excludedFirst > last || excludedLast < first)
                    continue;

                // the whole remainder is covered
                if (excludedFirst <= first && excludedLast >= last)
                {
                    // Moving first past last makes the check after the loop add nothing for this
                    // range.
                    first = last + 1ul;
                    break;
                }

                // The excluded span starts inside: the part before it is added and scanning
                // resumes after its end; if that end reaches last, first passes last and nothing
                // more is added.
                if (excludedFirst > first && excludedFirst <= last)
                {
                    result.Add(new IpAddressRange(first, excludedFirst - 1ul));
                    first = excludedLast + 1ul;
                }

                // The excluded span covers the current start but ends early, so only first moves
                // past it.
                if (excludedLast >= first && excludedLast < last)
                    first = excludedLast + 1ul;
            }

            // Whatever lies above the last overlapping exclusion survives as the final piece.
            if (first <= last)
                result.Add(new IpAddressRange(first, last));
        }

        return result.ToArray();
    }
}

/// <summary>
/// Contains methods for various IP address-related conversions.
/// </summary>
public static class IpAddressConverter
{

    /// <summary>
    /// Converts an IP address into a 128-bit number.
    /// </summary>
    /// <param name="_ip">IP address instance</param>
    /// <returns>128-bit number representing the input address.</returns>
    public static ClientInfo ConvertToUint128(IPAddress _ip)
    {
        byte[] bipv6 = _ip.GetAddressBytes().Reverse().ToArray();
        return ConvertFromBytes(bipv6);
    }

    /// <summary>
    /// Builds a 128-bit number from little Endian bytes (4 or 16 of them).
    /// </summary>
    /// <param name="_bytes">Address bytes, least significant first.</param>
    /// <returns>128-bit number</returns>
    public static ClientInfo ConvertFromBytes(byte[] _bytes)
    {
        uint n0;
        uint n1 = 0;
        uint h0 = 0;
        uint h1 = 0;

        // BitConverter reads in machine order, so on a little-endian host [1,0,0,10] reads as
        // 167772161. A 4-byte input fills only the lowest word; a longer one must have 16 bytes or
        // BitConverter throws.
        n0 = BitConverter.ToUInt32(_bytes, 0);

        if (_bytes.Length > 4)
        {
            n1 = BitConverter.ToUInt32(_bytes, 4);
            h0 = BitConverter.ToUInt32(_bytes, 8);
            h1 = BitConverter.ToUInt32(_bytes, 12);
        }

        ClientInfo.FromWords(out ClientInfo qw, n0, n1, h0, h1);
        return qw;
    }



    /// <summary>
    /// Converts an IPv4 address into an unsigned integer.
    /// </summary>
    /// <param name="_ip">IPv4 address instance</param>
    /// <returns>Integer value representing the input address.</returns>
    public static uint ConvertToUint32(IPAddress _ip)
    {
        return BitConverter.ToUInt32(_ip.GetAddressBytes().Reverse().ToArray(), 0);
    }

    /// <summary>
    /// Converts a 128-bit number into an IP address. An IPv4 address is returned
    /// when the number fits into 32 bits, unless an IPv6 address is requested.
    /// </summary>
    /// <param name="_num">128-bit number</param>
    /// <param name="_ipv6">True to force an IPv6 address.</param>
    public static IPAddress ConvertToAddress(ClientInfo _num, bool? _ipv6 = null)
    {
        byte[] bytes;

        // Without a true request the family still becomes IPv6 when the value needs more than 32
        // bits.
        bool ipv6 = _ipv6.HasValue && _ipv6.Value;

        if (_num.High != 0 || _num.Low > uint.MaxValue)
            ipv6 = true;

        if (!ipv6)
        {
            bytes = new byte[4];
            // Example: 167772161 gives [1,0,0,10] on a little-endian host, reversed below to
            // 10.0.0.1.
            Array.Copy(BitConverter.GetBytes((uint)_num.Low), 0, bytes, 0, 4);
        }
        else
        {
            bytes = new byte[16];
            // Low fills bytes 0 to 7 and High bytes 8 to 15; after the reversal High leads as the
            // network-order prefix.
            Array.Copy(BitConverter.GetBytes(_num.Low), 0, bytes, 0, 8);
            Array.Copy(BitConverter.GetBytes(_num.High), 0, bytes, 8, 8);
        }

        // BitConverter writes in machine order; reversing only on little-endian hosts gives
        // network order on either kind.
        if (BitConverter.IsLittleEndian)
            Array.Reverse(bytes);

        return new IPAddress(bytes);
    }

    /// <summary>
    /// Converts a uint value into an IPv4 address.
    /// </summary>
    /// <param name="_num">Integer value representing the address.</param>
    /// <returns>IPv4 address instance</returns>
    public static IPAddress ConvertFromUint32(uint _num)
    {
        // Example on a little-endian host: 167772161 gives [1,0,0,10], reversed to 10.0.0.1.
        return new IPAddress(BitConverter.GetBytes(_num).Reverse().ToArray());
    }

    public static string FormatAddress(ClientInfo _num)
    {
        // Uses the automatic family choice, so a value below 2^32 prints as IPv4.
        return ConvertToAddress(_num).ToString();
    }

    public static string FormatUint32Address(uint _num)
    {
        return ConvertFromUint32(_num).ToString();
    }
}

internal static class DateTimeExtensions
{
    public static string ToUtcInvariantString(this DateTime _dt)
    {
        // ToUniversalTime treats an Unspecified kind as local time; quoted literals and the
        // invariant culture keep the separators and the trailing Z fixed.
        return _dt.ToUniversalTime().ToString("yyyy'-'MM'-'dd' 'HH':'mm':'ss'Z'", System.Globalization.CultureInfo.InvariantCulture);
    }

    public static string ToUtcInvariantStringOrEmpty(this DateTime? _dt)
    {
        if (!_dt.HasValue)
            return string.Empty;

        return _dt.Value.ToUtcInvariantString();
    }
}

internal static class DictionaryExtensions
{
    /// <summary>
    /// Prints a dictionary to its string representation, tries to serialize inner collections.
    /// Collections are identified by the following interfaces:
    /// - IDictionary<string, object>
    /// - IDictionary<string, string>
    /// - IEnumerable<T>
    /// </summary>
    /// <param name="_obj"></param>
    /// <param name="_nIndentChars"></param>
    /// <param name="_bPadKeyChars"></param>
    /// <param name="_keyValueSeparator"></param>
    /// <param name="_sPrefix"></param>
    /// <param name="_bEmptyLineAfterEntry"></param>
    /// <returns></returns>
    public static string FormatDictionary<T>(
        this IDictionary<string, T> _obj,
        int _nIndentChars = 0,
        bool _bPadKeyChars = false,
        string _keyValueSeparator = ":",
        string _sPrefix = null,
        bool _bEmptyLineAfterEntry = false
        )
    {
        // Null or empty input gives an empty string, so an empty nested dictionary prints nothing
        // between its delimiters.
        if (_obj == null || _obj.Count == 0)
            return string.Empty;

        StringBuilder strBuilder = new StringBuilder();

        // Only a call with indent zero starts with a line break; nested calls start inline.
        if (_nIndentChars == 0)
            strBuilder.AppendLine();

        // The count check above keeps Max from seeing an empty key set.
        int maxKeyLength = _obj.Keys.Max(k => k.Length);
        string prefix = string.IsNullOrEmpty(_sPrefix) ? string.Empty : "[" + _sPrefix + "] ";
        // The extra text after each key, from StringTable, appears only when a prefix is given.
        string sPadKey = string.IsNullOrEmpty(_sPrefix) ? string.Empty : StringTable.Get(49364);

        foreach (var key in _obj.Keys)
        {
            strBuilder.Append(prefix + new string(' ', _nIndentChars) + (_bPadKeyChars ? key.PadRight(maxKeyLength) : key) + sPadKey + _keyValueSeparator + " ");

            // Dictionary checks come before the IEnumerable check since a dictionary is also
            // enumerable; nested ones are indented two more spaces, unpadded, joined by ", " and
            // wrapped in the same StringTable text, with no line break after.
            if (_obj[key] is IDictionary<string, object> objects)
            {
                strBuilder.Append(StringTable.Get(49375) + FormatDictionary(objects, _nIndentChars + 2, false, ", ") + StringTable.Get(49375));
            }
            else if (_obj[key] is IDictionary<string, string> strings)
            {
                strBuilder.Append(StringTable.Get(49375) + FormatDictionary(strings, _nIndentChars + 2, false, ", ") + StringTable.Get(49375));
            }
            else if (_obj[key] is IEnumerable<T> collection)
            {
                // Only sequences of the dictionary's own T are joined with "; "; a string under T
                // object is not IEnumerable<object> and prints through ToString below.
                strBuilder.AppendLine(string.Join("; ", collection));
            }
            else
            {
                // A null value appends just a line break.
                strBuilder.AppendLine(_obj[key]?.ToString());
            }

            if (_bEmptyLineAfterEntry)
                strBuilder.AppendLine();
        }

        // Trailing line breaks, including a requested empty line after the last entry, are removed
        // so the result can be embedded.
        return strBuilder.ToString().TrimEnd(new char[] { '\r', '\n' });
    }
}

internal static class XmlNodeExtensions
{
    public static string GetAttributeValue(this System.Xml.XmlNode _node, string _attrName, string _sDefault = null)
    {
        // Each step tolerates null: a missing node, attribute collection or attribute falls to the
        // default and then to an empty string, so the result is never null.
        return _node?.Attributes?[_attrName]?.InnerText ?? _sDefault ?? string.Empty;
    }

    public static int GetAttributeInt(this System.Xml.XmlNode _node, string _attrName, int _nDefault = 0)
    {
        // Null as default makes a missing attribute reach the parser as an empty string; the
        // numeric fallback is applied in StringExtensions.
        return StringExtensions.ToIntOrDefault(_node.GetAttributeValue(_attrName, null), _nDefault);
    }

    public static long GetAttributeLong(this System.Xml.XmlNode _node, string _attrName, long _nDefault = 0L)
    {
        return StringExtensions.ToLongOrDefault(_node.GetAttributeValue(_attrName, null), _nDefault);
    }

    public static DateTime? GetAttributeDateTime(this System.Xml.XmlNode _node, string _attrName)
    {
        // A missing attribute reaches ParseUtcDate as an empty string.
        return StringExtensions.ParseUtcDate(_node.GetAttributeValue(_attrName, null));
    }
}


/// <summary>
/// Display names of the allow-list entry kinds, keyed by number.
/// </summary>
internal sealed class IntKeyedLookup : StrictLookup<int>
{
    /// <summary>
    /// Returns a singleton instance of this type.
    /// </summary>
    public static IntKeyedLookup Instance => m_instance.Value;

    /// <summary>
    /// Private so Instance is the only way in; keys 0 to 2 map to the display names and the other
    /// base arguments pass as they stand.
    /// </summary>
    private IntKeyedLookup()
        : base(new Dictionary<int, string>()
        {
            { 0, "Regular" },
            { 1, "Authorized user" },
            { 2, "Authorized TLS fingerprint" }
        }, -1, null)
    { }

    /// <summary>
    /// Lazy in its default mode builds the instance once, on first access to Instance, even when
    /// threads race.
    /// </summary>
    static readonly Lazy<IntKeyedLookup> m_instance = new Lazy<IntKeyedLookup>(() => new IntKeyedLookup());
}

using System;
using System.Net;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Ip address range.
/// </summary>
[JsonConverter(typeof(IpRange.IpRangeConverter))]
public class IpRange
{
    /// <summary>
    /// Ip address for start of ip address range
    /// </summary>
    private IpNumber _begin;
    /// <summary>
    /// Ip address for end of ip address range
    /// </summary>
    private IpNumber _end;

    /// <summary>
    /// Prefix length of the first block of the range
    /// </summary>
    private byte _prefixLength;

    /// <summary>
    /// Gets empty/invalid ip address range.
    /// </summary>
    public static IpRange Empty => new IpRange();

    /// <summary>
    /// Gets ip address for start of ip address range.
    /// </summary>
    public IpNumber Start
    {
        get
        {
            return _begin;
        }
        private set
        {
            _begin = value;
        }
    }

    /// <summary>
    /// Gets ip address for end of ip address range.
    /// </summary>
    public IpNumber End
    {
        get
        {
            return _end;
        }
        private set
        {
            _end = value;
        }
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="IpRange"/> has Ipv6.
    /// </summary>
    /// <value><c>true</c> if has Ipv6; otherwise, <c>false</c>.</value>
    public bool IsIpv6
    {
        get
        {
            // Any bits above the low 32 of Value1, or any bit in Value2, mean the number does not
            // fit in an IPv4 address.
            if (Start.Value1 > uint.MaxValue) return true;
            if (Start.Value2 > 0) return true;
            if (End.Value1 > uint.MaxValue) return true;
            return End.Value2 != 0;
        }
    }

    /// <summary>
    /// Whether or not an end of the range was specified
    /// </summary>
    public bool HasEnd => End > 0;

    /// <summary>
    /// Whether or not we have a valid ip address range
    /// </summary>
    public bool IsValidRange
    {
        get
        {
            // A zero start is what Empty and failed parses produce, so it never counts as valid.
            if (!(Start > 0)) return false;
            // Zero end means a single address, which is valid on its own.
            if (End == 0) return true;
            return End > Start;
        }
    }

    /// <summary>
    /// The amount of ip addresses that are included in this range
    /// </summary>
    public IpNumber Size {
        get
        {
            // A range without an end holds exactly its start address.
            if (!HasEnd) return new IpNumber(1);
            return (End - Start) + 1;
        }
    }

    /// <summary>
    /// The prefix length of the first block of the range
    /// </summary>
    public byte PrefixLength
    {
        get
        {
            return _prefixLength;
        }
        private set
        {
            _prefixLength = value;
        }
    }

    /// <summary>
    /// Constructor is private
    /// </summary>
    IpRange()
    {
    }

    /// <summary>
    /// Creates an IpAddressRange with the specific ip address
    /// </summary>
    /// <param name="_ip"></param>
    public IpRange(IPAddress _ip)
    {
        Initialize(IpAddressConverter.ToIpNumber(_ip), new IpNumber(0));
    }

    /// <summary>
    /// Creates an IpAddressRange with the specific ip uint
    /// </summary>
    /// <param name="_ip"></param>
    public IpRange(uint _ip)
    {
        Initialize(new IpNumber(_ip), new IpNumber(0));
    }

    /// <summary>
    /// Creates an IpAddressRange with the specific start and end ip uints
    /// </summary>
    /// <param name="_begin"></param>
    /// <param name="_end"></param>
    public IpRange(uint _begin, uint _end)
    {
        Initialize(new IpNumber(_begin), new IpNumber(_end));
    }

    /// <summary>
    /// Creates an IpAddressRange with the specific start and end ip addresses
    /// </summary>
    /// <param name="_begin"></param>
    /// <param name="_end"></param>
    public IpRange(IPAddress _begin, IPAddress _end)
    {
        Initialize(IpAddressConverter.ToIpNumber(_begin), IpAddressConverter.ToIpNumber(_end));
    }

    /// <summary>
    /// Creates an IpAddressRange with the specific start and end ip addresses
    /// </summary>
    /// <param name="_begin"></param>
    /// <param name="_end"></param>
    public IpRange(IpNumber _begin, IpNumber _end)
    {
        Initialize(_begin, _end);
    }

    /// <summary>
    ///     Sets the start and end of the range and the prefix length of its first block.
    /// </summary>
    /// <param name="_begin">Start ip address.</param>
    /// <param name="_end">End ip address.</param>
    private void Initialize(IpNumber _begin, IpNumber _end)
    {
        Start = _begin;
        // An end equal to the start is stored as zero, so a one-address range compares equal to
        // one built without an end and HasEnd stays false.
        End = _end == _begin ? new IpNumber(0) : _end;
        // Single addresses and reversed (invalid) ranges keep prefix length zero; only ranges
        // with an end above the start get a computed first block.
        if (!HasEnd || End < Start) return;
        // Only the first block from IpBlock.EnumerateRange is kept, so a range that is not one aligned
        // block reports the prefix of its leading block alone.
        PrefixLength = (byte)Enumerable.First(IpBlock.EnumerateRange(IpAddressConverter.ToIpAddress(Start, IsIpv6), IpAddressConverter.ToIpAddress(End, IsIpv6))).PrefixLength;
    }

    /// <summary>
    /// Check if set contains the value.
    /// </summary>
    /// <param name="_point">Specify ip address.</param>
    public bool Contains(IpRange _point)
    {
        // Both bounds of the other range are tested; a range with no end has its start as its
        // upper bound.
        var upper = HasEnd ? _end : _begin;
        var pointUpper = _point.HasEnd ? _point.End : _point.Start;
        return _begin <= _point.Start && pointUpper <= upper;
    }

    /// <summary>
    /// Determines whether the specified <see cref="object"/> is equal to the current <see cref="IpRange"/>.
    /// </summary>
    /// <param name="_v2">The <see cref="object"/> to compare with the current <see cref="IpRange"/>.</param>
    /// <returns><c>true</c> if the specified <see cref="object"/> is equal to the current
    /// <see cref="IpRange"/>; otherwise, <c>false</c>.</returns>
    public override bool Equals(object _v2)
    {
        if (_v2 == null)
        { 
            return false;
        }

        if (ReferenceEquals(this, _v2))
        { 
            return true;
        }

        // Exact type match keeps a subclass from comparing equal to a base instance.
        if (_v2.GetType() != GetType())
        { 
            return false;
        }

        return HasSameBounds((IpRange) _v2);
    }

    /// <summary>
    /// Determines whether the specified range is equal to the current <see cref="IpRange"/>.
    /// </summary>
    /// <param name="_other">Range to compare with</param>
    /// <returns>Whether or not the ip address ranges are equal</returns>
    public bool EqualsRange(IpRange _other)
    {
        if (ReferenceEquals(_other, null))
        {
            return false;
        }

        if (ReferenceEquals(this, _other))
        {
            return true;
        }

        return HasSameBounds(_other);
    }

    /// <summary>
    /// Checks whether the start and end of both ranges are equal
    /// </summary>
    /// <param name="_other">Range to compare with</param>
    private bool HasSameBounds(IpRange _other)
    {
        return Start == _other.Start && End == _other.End;
    }

    /// <summary>
    /// Serves as a hash function for a <see cref="IpRange"/> object.
    /// </summary>
    /// <returns>A hash code for this instance that is suitable for use in hashing algorithms and data structures such as a hash table.</returns>
    public override int GetHashCode()
    {
        // FNV-style mix of the two bounds, matching HasSameBounds so equal ranges hash alike;
        // unchecked lets the multiplications wrap.
        return unchecked((((int)2166136261 * 0x01000193) ^ Start.GetHashCode()) * 0x01000193 ^ End.GetHashCode());
    }

    /// <summary>
    /// Checks if the first and second IPAddressRange are equal.
    /// </summary>
    /// <param name="_set1">First IpAddressRange</param>
    /// <param name="_set2">Second IpAddressRange</param>
    /// <returns>Whether or not the ip address ranges are equal</returns>
    public static bool operator ==(IpRange _set1, IpRange _set2)
    {
        // Two nulls are equal; a null on the left only is handled here because EqualsRange needs
        // an instance.
        if (ReferenceEquals(_set1, null))
        {
            return ReferenceEquals(_set2, null);
        }             

        return _set1.EqualsRange(_set2);
    }

    /// <summary>
    /// Checks if the first and second IPAddressRange are not equal.
    /// </summary>
    /// <param name="_set1">First IpAddressRange</param>
    /// <param name="_set2">Second IpAddressRange</param>
    /// <returns>Whether or not the ip address ranges are equal</returns>
    public static bool operator !=(IpRange _set1, IpRange _set2)
    {
        return !(_set1 == _set2);
    }

    /// <summary>
    /// Serializes this IPAddressRange to a string as JSON
    /// </summary>
    /// <returns>JSON string of this ip address range</returns>
    public string ToJson()
    {
        return JsonConvert.SerializeObject(this);
    }

    /// <summary>
    /// Deserializes a string of JSON to an IPAddressRange object
    /// </summary>
    /// <param name="_json">json string that is an IPAddressRange, output of ToJson()</param>
    /// <returns>deserialized IPAddressRange object</returns>
    public static IpRange FromJson(string _json)
    {
        return JsonConvert.DeserializeObject<IpRange>(_json);
    }

    /// <summary>
    /// Converts the value of this instance to a string.
    /// </summary>
    public override string ToString()
    {
        return ToCidrString();
    }

    /// <summary>
    /// Converts the value of this instance to a string.
    /// </summary>
    public string ToRangeString()
    {
        var begin = IpAddressConverter.ToIpAddress(Start, IsIpv6);
        var end = IpAddressConverter.ToIpAddress(End, IsIpv6);

        if (!HasEnd) 
        {
            return string.Format(ResourceStringTable.GetString(26043), begin);
        }

        return string.Format(ResourceStringTable.GetString(26047), begin, end);
    }

    /// <summary>
    /// Converts the value of this instance to a string.
    /// </summary>
    public string ToCidrString()
    {
        var begin = IpAddressConverter.ToIpAddress(Start, IsIpv6);

        if (!HasEnd) 
        {
            return string.Format(ResourceStringTable.GetString(26023), begin);
        }

        return string.Format(ResourceStringTable.GetString(26027), begin, PrefixLength);
    }

    /// <summary>
    /// Parses an ip address from a string, resulting in an ip address range
    /// </summary>
    /// <param name="_v2">String that is either an ip address, cidr or start-end range</param>
    /// <returns>Parsed ip address range</returns>
    public static IpRange Parse(string _v2)
    {
        // Null or empty input yields Empty rather than throwing.
        if (string.IsNullOrEmpty(_v2))
        {
            return Empty;
        }

        // CIDR is tried before start-end and a bare address, since a slash form would not parse as
        // either.
        if (TryParseAsCIDR(_v2, out IPAddress _begin, out IPAddress _end))
        {
            return new IpRange(_begin, _end);
        }

        if (TryParseAsStartEnd(_v2, out _begin, out _end))
        {
            return new IpRange(_begin, _end);
        }

        if (IPAddress.TryParse(_v2, out IPAddress _point))
        {
            return new IpRange(_point);
        }

        // Unparsable text also yields Empty; callers check IsValidRange.
        return Empty;
    }

    /// <summary>
    /// Tries to parse an ip address from a string in the form of a cidr
    /// </summary>
    /// <param name="_value">String value that is the ip address in cidr format</param>
    /// <param name="_begin">IP Address of beginning of range.</param>
    /// <param name="_end">IP Address of end of range.</param>
    /// <returns>True if <paramref name="_value"/> is a CIDR; otherwise false.</returns>
    private static bool TryParseAsCIDR(string _value, out IPAddress _begin, out IPAddress _end)
    {
        _begin = null;
        _end = null;

        if (string.IsNullOrEmpty(_value))
        {
            return false;
        }

        var parts = _value.Split('/');
        if (parts.Length != 2)
        {
            return false;
        }

        // The address part keeps its host bits here; they are cleared and set below to form the
        // bounds.
        if (!IPAddress.TryParse(parts[0], out _begin) || !int.TryParse(parts[1], out var prefixLength))
        {
            return false;
        }

        var bytes = _begin.GetAddressBytes();
        // Four bytes means IPv4 with 32 bits; anything else is taken as IPv6 with 128.
        var length = (bytes.Length == 4) ? 32 : 128;
        if (prefixLength < 0 || prefixLength > length)
        {
            return false;
        }

        // Build a bitmask
        var mask = new byte[bytes.Length];
        // Whole bytes of the mask; with prefix 26 this is 3 full bytes and m is 2 leftover bits.
        var i = prefixLength / 8;
        var m = prefixLength % 8;
        for (var idx = 0; idx < i; idx++)
        {
            mask[idx] = 255;
        }

        // Shifting 1 bit back for each additional one, a /26 would have [255, 255, 255, 192]
        if (m > 0)
        {
            mask[i] = (byte)(255 << (8 - m));
        }

        // Perform binary comparisons
        var startIP = new byte[bytes.Length];
        var endIP = new byte[bytes.Length];
        for (var idx = 0; idx < bytes.Length; idx++)
        {
            startIP[idx] = (byte)(bytes[idx] & mask[idx]);
            endIP[idx] = (byte)(bytes[idx] | ~mask[idx]);
        }

        _begin = new IPAddress(startIP);
        _end = new IPAddress(endIP);
        return true;
    }

    /// <summary>
    /// Tries to parse an ip address from a string in the form of start-end
    /// </summary>
    /// <param name="_value">String value that is start-end format</param>
    /// <param name="_begin">IP Address of beginning of range.</param>
    /// <param name="_end">IP Address of end of range.</param>
    /// <returns>True if <paramref name="_value"/> is a start-end range; otherwise false.</returns>
    private static bool TryParseAsStartEnd(string _value, out IPAddress _begin, out IPAddress _end)
    {
        _begin = null;
        _end = null;

        if (string.IsNullOrEmpty(_value))
        {
            return false;
        }

        // Exactly one dash is required; extra dashes make the text fall through to a plain address
        // parse.
        var parts = _value.Split('-');
        if (parts.Length != 2)
        {
            return false;
        }

        return IPAddress.TryParse(parts[0], out _begin) && IPAddress.TryParse(parts[1], out _end);
    }

    /// <summary>
    /// Parses an ip address range from a string. Can be in the form of a host, ip address, cidr or start-end range
    /// </summary>
    /// <param name="_value">Data to parse from</param>
    /// <returns>Parsed IpAddressRange</returns>
    public static IpRange ParseHost(string _value)
    {
        if (TryParseAsCIDR(_value, out var _begin, out var _end))
            return new IpRange(_begin, _end);

        // A scheme prefix is added so hosts with ports or paths parse as absolute URIs; if the
        // host is an address literal only that address is used, otherwise the raw text goes
        // through Parse.
        if (Uri.TryCreate(ResourceStringTable.GetString(26003) + _value, UriKind.Absolute, out var _result))
        {
            if (IPAddress.TryParse(_result.Host, out var _ip))
            {
                return new IpRange(_ip);
            }
        }
        return Parse(_value);
    }

    /// <summary>
    /// JSON Converter for IPAddressRange
    /// </summary>
    public class IpRangeConverter : JsonConverter
    {
        /// <summary>
        /// Writes JSON data from an object
        /// </summary>
        /// <param name="_w">Writer</param>
        /// <param name="_value">Value to write</param>
        /// <param name="_s">Serializer to write with</param>
        public override void WriteJson(JsonWriter _w, object _value, JsonSerializer _s)
        {
            var iprange = (IpRange)_value;
            _w.WriteStartObject();
            _w.WritePropertyName(ResourceStringTable.GetString(26011));
            // The range is written as four ulongs in order: start low, start high, end low, end
            // high, which ReadJson reads back by position.
            _s.Serialize(_w, new ulong[] { iprange.Start.Value1, iprange.Start.Value2, iprange.End.Value1, iprange.End.Value2 });
            _w.WriteEndObject();
        }

        /// <summary>
        /// Reads JSON data into an object
        /// </summary>
        /// <param name="_r">Reader</param>
        /// <param name="_0">Type of object, not used</param>
        /// <param name="_1">Value to initialize existing object, not used</param>
        /// <param name="_2">Serializer to read with, not used</param>
        public override object ReadJson(JsonReader _r, System.Type _0, object _1, JsonSerializer _2)
        {
            // Only the first property is read, whatever its name, and it must hold at least four
            // numbers.
            var _v = JObject.Load(_r).Properties().First().Value;
            IpNumber _start;
            // The TryCreate result is ignored, so whatever it leaves in _start is used even on
            // failure.
            IpNumber.TryCreate(out _start, (ulong)_v[0], (ulong)_v[1]);
            IpNumber _end;
            IpNumber.TryCreate(out _end, (ulong)_v[2], (ulong)_v[3]);
            return new IpRange(_start, _end);
        }

        /// <summary>
        /// Checks whether this converter can convert an object
        /// </summary>
        /// <param name="objectType">Type to check for conversion</param>
        /// <returns>True if can convert, false if not</returns>
        public override bool CanConvert(System.Type objectType)
        {
            return typeof(IpRange).IsAssignableFrom(objectType);
        }
    }
}

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System;
using System.Net;

/// <summary>
/// A class representing an IP range consisting of first-last boundaries.
/// Supports both IPv4 and IPv6.
/// </summary>
[JsonConverter(typeof(IpRange.IpRangeConverter))]
public class IpRange
{
    /// <summary>
    /// Factory property for the empty IpRange
    /// </summary>
    public static IpRange Empty { get { return new IpRange(); } }

    /// <summary>
    /// The first address of the range (inclusive)
    /// </summary>
    public IpNumber FirstAddress { get; private set; }

    /// <summary>
    /// The last address of the range (inclusive), zero for a single address
    /// </summary>
    public IpNumber LastAddress { get; private set; }

    /// <summary>
    /// Whether or not the range is IPv6
    /// </summary>
    public bool IsIPv6
    {
        get
        {
            // Any value above 32 bits in either bound makes the whole range IPv6; an IPv6 range
            // whose values all fit in 32 bits is therefore treated as IPv4.
            return FirstAddress.Low > uint.MaxValue || FirstAddress.High > 0 ||
                   LastAddress.Low > uint.MaxValue || LastAddress.High != 0;
        }
    }

    /// <summary>
    /// Whether or not the set represents a range or a single address.
    /// True = Range, False = Single Address
    /// </summary>
    public bool IsRange
    {
        get
        {
            // A single address is stored with a zero last address
            return LastAddress > 0;
        }
    }

    /// <summary>
    /// True if the first address is set and the last address is either
    /// unset or beyond the first address
    /// </summary>
    public bool IsInverted
    {
        get
        {
            // An unset first address is never inverted. The test is true for ordinary ascending
            // ranges, which is the reverse of what the name suggests.
            if (FirstAddress > 0)
                return LastAddress == 0 || LastAddress > FirstAddress;

            return false;
        }
    }

    /// <summary>
    /// The number of addresses in the range
    /// </summary>
    public IpNumber Count
    {
        get
        {
            // If it is not a range, the count is always 1
            if (!IsRange)
                return 1;

            return LastAddress - FirstAddress + 1ul;
        }
    }

    /// <summary>
    /// Gets the prefix length of the range (CIDR notation). If the range
    /// is not a valid range, the value is 0.
    /// </summary>
    public byte PrefixLength { get; private set; }

    /// <summary>
    /// Creates an empty IpRange
    /// </summary>
    private IpRange() { }

    /// <summary>
    /// Constructs the IpRange from an IPAddress
    /// </summary>
    /// <param name="address">The address to construct the range from</param>
    public IpRange(IPAddress address) : this(IpAddressConverter.ToIpNumber(address), 0) { }
    /// <summary>
    /// Constructs the IpRange from a RangeBounds
    /// </summary>
    /// <param name="address">The bounds to construct the range from</param>
    public IpRange(RangeBounds address) : this((IpNumber)(uint)address.low, (IpNumber)(uint)address.high) { }

    /// <summary>
    /// Constructs the IpRange from an IPv4 address
    /// </summary>
    /// <param name="address">The address to contruct the range from</param>
    public IpRange(uint address) : this(new IpNumber(address), 0) { }
    /// <summary>
    /// Constructs a range between two Ipv4 addresses
    /// </summary>
    /// <param name="start">The start of the range</param>
    /// <param name="end">The end of the range</param>
    public IpRange(uint start, uint end) : this(new IpNumber(start), new IpNumber(end)) { }

    /// <summary>
    /// Constructs a range from two IPv4 or IPv6 addresses
    /// </summary>
    /// <param name="start">The start of the range</param>
    /// <param name="end">The end of the range</param>
    public IpRange(IPAddress start, IPAddress end) : this(IpAddressConverter.ToIpNumber(start), IpAddressConverter.ToIpNumber(end)) { }

    /// <summary>
    /// Constructs a range from two IpNumber IP address values
    /// </summary>
    /// <param name="start">The start of the range</param>
    /// <param name="end">The end of the range</param>
    public IpRange(IpNumber start, IpNumber end)
    {
        FirstAddress = start;
        // An equal start and end collapses to the single-address form, so IsRange, Count and
        // ToCidrString treat it as one address.
        LastAddress = start == end ? (IpNumber)0 : end;

        // A single address keeps PrefixLength at 0 and skips the network lookup.
        if (IsRange == false)
            return;

        // A last address below the first is stored as given but gets prefix 0; Count would then go
        // through IpNumber subtraction with last smaller than first.
        if (LastAddress <= FirstAddress)
        {
            PrefixLength = 0;
            return;
        }

        // Only the first network covering the bounds is used, so a range that is not an exact CIDR
        // block reports the prefix of its leading block, not of the whole range.
        IpNetwork network = IpNetwork.GetNetworks(
            IpAddressConverter.ToIPAddress(FirstAddress, IsIPv6),
            IpAddressConverter.ToIPAddress(LastAddress, IsIPv6)).FirstOrDefault();
        PrefixLength = (byte)(network != null ? network.PrefixLength : 0u);
    }

    /// <summary>
    /// Returns whether the first address of the given range lies within this range
    /// </summary>
    public bool Contains(IpRange range)
    {
        // Only the first address of the given range is tested. A single-address range stores a
        // last address of 0, so its first address serves as the upper bound.
        return range.FirstAddress >= FirstAddress && range.FirstAddress <= (IsRange ? LastAddress : FirstAddress);
    }

    /// <summary>
    /// Compares two IpRange objects, returns true if they are equal
    /// </summary>
    public override bool Equals(object obj)
    {
        // If the object is null, they are not equal
        if (obj == null)
            return false;

        // Reference check
        if (ReferenceEquals(this, obj))
            return true;

        // If they are different types, they are not equal
        if (obj.GetType() != GetType())
            return false;

        return Equals_IPRange((IpRange)obj);
    }

    /// <summary>
    /// Compares two IpRange objects, returns true if they are equal
    /// </summary>
    public bool Equals2(IpRange obj)
    {
        // If the object is null, they are not equal
        if (ReferenceEquals(obj, null))
            return false;

        // Reference check
        if (ReferenceEquals(this, obj))
            return true;

        return Equals_IPRange(obj);
    }

    /// <summary>
    /// Internal method for comparing two IpRange objects.
    /// </summary>
    private bool Equals_IPRange(IpRange newRange)
    {
        // Prefix length is not compared; it is derived from the two bounds.
        return (FirstAddress == newRange.FirstAddress &&
                LastAddress == newRange.LastAddress);
    }

    public override int GetHashCode()
    {
        // FNV-1a offset basis and prime, applied to the two bounds in the same way Equals compares
        // them.
        int hash = unchecked((int)2166136261);

        // ((F * P) ^ VALUE).GetHashCode() * P ^ VALUE.GetHashCode()...
        hash = ((hash * 16777619) ^ FirstAddress.GetHashCode()) * 16777619 ^ LastAddress.GetHashCode();

        return hash;
    }

    public static bool operator ==(IpRange _range1, IpRange _range2)
    {
        // If we're not comparing null with null
        if (!ReferenceEquals(_range1, null))
            return _range1.Equals2(_range2);
        else
            return ReferenceEquals(_range2, null);
    }
    public static bool operator !=(IpRange _range1, IpRange _range2)
    {
        return !(_range1 == _range2);
    }

    /// <summary>
    /// Serializes the data of the IpRange into a JSON string
    /// </summary>
    /// <returns>string</returns>
    public string ToJson()
    {
        return JsonConvert.SerializeObject(this);
    }

    /// <summary>
    /// Deserializes the JSON string into an IpRange
    /// </summary>
    /// <param name="json">JSON string</param>
    /// <returns></returns>
    public static IpRange FromJson(string json)
    {
        return JsonConvert.DeserializeObject<IpRange>(json);
    }

    /// <summary>
    /// ToString overwrite.
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
        return ToCidrString();
    }

    /// <summary>
    /// Returns a string representing the range as a single address or in first-last notation.
    /// </summary>
    /// <returns></returns>
    public string ToRangeString()
    {
        IPAddress privStart = IpAddressConverter.ToIPAddress(FirstAddress, IsIPv6);
        IPAddress privEnd = IpAddressConverter.ToIPAddress(LastAddress, IsIPv6);
        if (IsRange == false)
            return String.Format(ResourceStrings.Lookup(61724), privStart);
        else
            return String.Format(ResourceStrings.Lookup(61717), privStart, privEnd);
    }

    /// <summary>
    /// Returns the IpRange in CIDR notation if possible
    /// </summary>
    public string ToCidrString()
    {
        IPAddress privStart = IpAddressConverter.ToIPAddress(FirstAddress, IsIPv6);
        if (IsRange == false)
            return String.Format(ResourceStrings.Lookup(62882), privStart);
        else
            return String.Format(ResourceStrings.Lookup(63082), privStart, PrefixLength);
    }

    /// <summary>
    /// Parses a string in CIDR format or with General/High-Low format
    /// </summary>
    /// <example>
    /// - CIDR: 192.168.0.1/24
    /// - General/High-Low: 192.168.0.1-192.168.0.255
    /// </example>
    /// <param name="line">Line to parse</param>
    public static IpRange Parse(string line)
    {
        if (string.IsNullOrWhiteSpace(line))
            return Empty;

        // Trimming here means none of the parsers sees surrounding whitespace.
        string currAddress = line.Trim();

        IPAddress ipFrom, ipTo;
        // CIDR is tried first. A line with both '/' and '-' fails both range forms and also fails
        // as a plain address.
        if (TryParseIPv4Range(currAddress, out ipFrom, out ipTo))
            return new IpRange(ipFrom, ipTo);
        else if (TryParseDashRange(currAddress, out ipFrom, out ipTo))
            return new IpRange(ipFrom, ipTo);
        else if (IPAddress.TryParse(currAddress, out ipFrom))
            return new IpRange(ipFrom);
        else
            return Empty;
    }

    /// <summary>
    /// Attempts to parse the given string as an address range. The string should be in
    /// [ip]/[prefix length] (CIDR) format.
    /// </summary>
    /// <param name="input">The string to parse</param>
    private static bool TryParseIPv4Range(string input, out IPAddress from, out IPAddress to)
    {
        from = to = null;

        if (string.IsNullOrWhiteSpace(input))
            return false;

        string[] parts = input.Trim().Split('/');

        // Only accept 2 parts
        if (parts.Length != 2)
            return false;

        // Ip portion
        string ip = parts[0].Trim();
        // Mask portion
        string mask = parts[1].Trim();

        int maskValue;
        // The mask is parsed with int.TryParse, so a sign or leading zeros are accepted before the
        // range check.
        if (IPAddress.TryParse(ip, out from) == false || int.TryParse(mask, out maskValue) == false)
            return false;

        byte[] ipBytes = from.GetAddressBytes();

        // Calculate maximum bits
        int maxBits = ipBytes.Length == 4 ? 32 : 128;

        // If mask value is out of bounds, exit TryParse
        if (maskValue < 0 || maskValue > maxBits)
            return false;

        byte[] bitmaskBytes = new byte[ipBytes.Length];

        byte setByteCount;
        sbyte remainingBits = 0;
        // If mask value is 0, skip this step
        if (maskValue != 0)
        {
            // Calculate how many bits should be flipped
            remainingBits = (sbyte)(maskValue % 8);
            // Example: /20 gives 2 full bytes and 4 remaining bits, so the mask is 255.255.240.0.
            setByteCount = (byte)(maskValue / 8);

            for (int i = 0; i < setByteCount; ++i)
                bitmaskBytes[i] = byte.MaxValue; // Set all bits to 1

            // So that we wouldn't stray outside of the bitmask array if remainingBits equal zero
            if (remainingBits > 0)
                bitmaskBytes[setByteCount] = (byte)(byte.MaxValue << 8 - remainingBits);
        }


        byte[] startBytes = new byte[ipBytes.Length];
        byte[] endBytes = new byte[ipBytes.Length];
        for (int currIndex = 0; currIndex < ipBytes.Length; ++currIndex)
        {
            startBytes[currIndex] = (byte)(ipBytes[currIndex] & bitmaskBytes[currIndex]);
            endBytes[currIndex] = (byte)(ipBytes[currIndex] | ~bitmaskBytes[currIndex]);
        }

        from = new IPAddress(startBytes);
        to = new IPAddress(endBytes);

        return true;
    }

    private static bool TryParseDashRange(string input, out IPAddress start, out IPAddress end)
    {
        start = end = null;

        if (string.IsNullOrWhiteSpace(input))
            return false;


        string[] parts = input.Trim().Split('-');

        // Only accept 2 parts
        if (parts.Length != 2)
            return false;

        // Start portion
        string from = parts[0].Trim();
        // End portion
        string to = parts[1].Trim();

        if (IPAddress.TryParse(from, out start) == false)
            return false;

        if (IPAddress.TryParse(to, out end) == false)
            return false;

        // Addresses are not the same type (v4 or v6)
        if (start.AddressFamily != end.AddressFamily)
            return false;

        // IPs should be in order from small to great
        IpNumber start128 = IpAddressConverter.ToIpNumber(start);
        // Equal ends are accepted here, and the constructor then turns them into a single address.
        return IpAddressConverter.ToIpNumber(end) >= start128;
    }

    /// <summary>
    /// Tries to parse the input string as the host of an URI
    /// and falls back to the Parse method otherwise.
    /// </summary>
    public static IpRange ParseHost(string line)
    {
        // Create the URI with a valid schema
        Uri newUri;
        if (Uri.TryCreate(ResourceStrings.Lookup(63243) + line, UriKind.Absolute, out newUri))
        {
            // Try to parse for an IPAddress
            IPAddress address;
            if (IPAddress.TryParse(newUri.Host, out address))
                return new IpRange(address);
        }

        return IpRange.Parse(line);
    }

    /// <summary>
    /// A private class used for JSON serialization / deserialization
    /// </summary>
    private class IpRangeConverter : JsonConverter
    {
        /// <summary>
        /// Writes the IpRange items into an array
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="value"></param>
        /// <param name="serializer"></param>
        public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
        {
            IpRange range = (IpRange)value;

            writer.WriteStartObject();

            writer.WritePropertyName(ResourceStrings.Lookup(63550));
            // The layout is a fixed order of four values: first low, first high, last low, last
            // high. ReadJson depends on this order.
            serializer.Serialize(writer, new UInt64[] { range.FirstAddress.Low, range.FirstAddress.High, range.LastAddress.Low, range.LastAddress.High });

            writer.WriteEndObject();
        }

        /// <summary>
        /// Reads the IpRange from an array of items
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="objectType"></param>
        /// <param name="existingValue"></param>
        /// <param name="serializer"></param>
        public override object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
        {
            // The value of the first property holds the array
            JToken jsonObj = JObject.Load(reader).Properties().First().Value;

            IpNumber start = new IpNumber((UInt64)jsonObj[0], (UInt64)jsonObj[1]);
            IpNumber end = new IpNumber((UInt64)jsonObj[2], (UInt64)jsonObj[3]);

            // Rebuilding goes through the constructor, so an equal start and end is re-collapsed
            // and the prefix is recomputed.
            return new IpRange(start, end);
        }

        /// <summary>
        /// Returns whether or not the type can be converted by this converter
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return typeof(IpRange).IsAssignableFrom(objectType);
        }
    }
}

namespace Configuration
{
    using System;
    using System.Linq;
    using System.Net;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using draleza.lib;

    /// <summary>
    /// IP address set
    /// IPv4 or IPv6 address supported
    /// </summary>
    [JsonConverter(typeof(IpRangeJsonConverter))]
	public class IpRange
	{
        private SortKey start;

        private SortKey end;

        private byte prefixLength;

        /// <summary>
        /// An empty ip set
        /// </summary>
        public static IpRange Empty => new IpRange();

		/// <summary>
		/// Begin of the set of ip addresses
		/// </summary>
		public SortKey Start
		{
            get { return this.start; }
            private set { this.start = value; }
		}

        /// <summary>
        /// End of the set of ip addresses
        /// </summary>
        public SortKey End
        {
            get { return this.end; }
            private set { this.end = value; }
        }

        /// <summary>
        /// Set is an IPv6 address
        /// </summary>
        public bool UsesIPv6 => this.Start.cc > uint.MaxValue || this.Start.cd > 0 || this.End.cc > uint.MaxValue || this.End.cd != 0;

        /// <summary>
        /// This is a IP address range (Range > 1)
        /// </summary>
        public bool IsRange => this.End > 0;

        /// <summary>
        /// This is a valid set
        /// (Begin is set, End is either not set or lies after Begin)
        /// </summary>
        public bool HasAddresses => this.Start > 0 && (this.End == 0 || this.End > this.Start);

        /// <summary>
        /// Range of the set
        /// </summary>
        public SortKey AddressCount => IsRange ? this.End - this.Start + 1ul : (SortKey)1u;

        /// <summary>
        /// Network mask of the CIDR block
        /// </summary>
        public byte PrefixLength
        {
            get { return prefixLength; }
            private set { prefixLength = value; }
        }

        /// <summary>
        /// An empty factor
        /// </summary>
        private IpRange()
        {
        }

        /// <summary>
        /// Init an ip set containing 1 ip address
        /// </summary>
        /// <param name="ipAddress">A specific IP address</param>
        public IpRange(IPAddress ipAddress)
		{
            // A zero End marks a set that holds this one address only.
            this.Initialize(IpAddressHelper.ToAddressValue(ipAddress), (SortKey) default(uint));
        }

        /// <summary>
        /// Init an ip set from an IPv4 address range
        /// </summary>
        /// <param name="ipv4Address">A specific IPv4 address range</param>
        public IpRange(ManifestRule ipv4Address)
		{
            this.Initialize((SortKey)(ipv4Address).je, (SortKey)(ipv4Address).jf);
        }

        /// <summary>
        /// Init an ip set containing 1 ip address
        /// </summary>
        /// <param name="ipAddress">A specific IP address</param>
        public IpRange(uint ipAddress)
		{
            this.Initialize(new SortKey(ipAddress), (SortKey)default(uint));
        }

        /// <summary>
        /// Init an ip set containing 1 or more IPv4 adresses
        /// </summary>
        /// <param name="firstAddress">First address in set</param>
        /// <param name="lastAddress">Last address of the set</param>
        public IpRange(uint firstAddress, uint lastAddress)
        {
            this.Initialize(new SortKey(firstAddress), new SortKey(lastAddress));
        }

        /// <summary>
        /// Init an ip set containing 1 or more IP adresses
        /// </summary>
        /// <param name="firstAddress">First address in set</param>
        /// <param name="lastAddress">Last address of the set</param>
        public IpRange(IPAddress firstAddress, IPAddress lastAddress)
        {
            this.Initialize(IpAddressHelper.ToAddressValue(firstAddress), IpAddressHelper.ToAddressValue(lastAddress));
        }

        /// <summary>
        /// Init an ip set containing 1 or more IP adresses
        /// </summary>
        /// <param name="firstAddress">First address in set</param>
        /// <param name="lastAddress">Last address of the set</param>
        public IpRange(SortKey firstAddress, SortKey lastAddress)
        {
            this.Initialize(firstAddress, lastAddress);
        }

        private void Initialize(SortKey firstAddress, SortKey lastAddress)
        {
            this.Start = firstAddress;
            // A single address keeps End at zero, so equal first and last addresses collapse to
            // the same shape as the one-address constructors. IsRange, equality and the JSON form
            // all depend on this.
            this.End = firstAddress == lastAddress ? (SortKey)default(uint) : lastAddress;

            // Single addresses leave PrefixLength at zero. ToCidrString never prints it for them.
            if (IsRange)
            {
                if (this.End > this.Start)
                {
                    var cidr = CIDR.EnumerateCidrs(IpAddressHelper.GetIpAddress(this.Start, UsesIPv6), IpAddressHelper.GetIpAddress(this.End, UsesIPv6)).FirstOrDefault();
                    PrefixLength = (byte)(cidr != null ? cidr.PrefixLength : 0);
                }
                else
                {
                    PrefixLength = 0;
                }
            }
        }

        /// <summary>
        /// IP Address set contains the specific set
        /// </summary>
        /// <param name="set">IP address set</param>
        /// <returns>TRUE if contains</returns>
        public bool Contains(IpRange set)
        {
            // Both ends of the given set are compared against this span. A single address here
            // matches only an equal single address.
            return set.Start >= this.Start && (set.IsRange ? set.End : set.Start) <= (IsRange ? this.End : this.Start);
        }

        /// <summary>
        /// Equality
        /// </summary>
        /// <param name="obj">obj to compare with</param>
        /// <returns>True if all internal properties are equal</returns>
        public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			if (object.ReferenceEquals(this, obj))
				return true;

			if (obj.GetType() != this.GetType())
				return false;

            return this.IsEqualTo((IpRange) obj);
        }

        /// <summary>
        /// Equality
        /// </summary>
        /// <param name="other">obj to compare with</param>
        /// <returns>True if all internal properties are equal</returns>
        public bool IsSameAs(IpRange other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return this.IsEqualTo(other);
        }

        /// <summary>
        /// Internal equality for 2 objs
        /// </summary>
        /// <param name="set">ip set</param>
        /// <returns>True if the two ip set are equal</returns>
        private bool IsEqualTo(IpRange set)
        {
            return this.Start == (set).Start && this.End == (set).End;
        }

        /// <summary>
        /// Return hash code of 2 values
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                // These are the 32-bit FNV offset basis and prime. The unchecked block lets the
                // multiplications wrap instead of throwing.
                int hash = (int)2166136761;
                hash = (hash * 16777619) ^ this.Start.GetHashCode();
                hash = (hash * 16777619) ^ this.End.GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// Equality operator
        /// </summary>
        /// <param name="_set1">Ip set 1</param>
        /// <param name="_set2">Ip set 2</param>
        /// <returns>True if equal</returns>
        public static bool operator ==(IpRange _set1, IpRange _set2)
		{
			// A null left side equals only a null right side. Otherwise the comparison goes
			// through IsSameAs, which handles a null right side.
			if (!ReferenceEquals(_set1, null))
				return _set1.IsSameAs(_set2);

            return ReferenceEquals(_set2, null);
        }

        /// <summary>
        /// Not-Equality operator
        /// </summary>
        /// <param name="_set1">Ip set 1</param>
        /// <param name="_set2">Ip set 2</param>
        /// <returns>True if not equal</returns>
        public static bool operator !=(IpRange _set1, IpRange _set2)
		{
			return !(_set1 == _set2);
		}

		/// <summary>
		/// Serialize
		/// </summary>
		/// <returns>JSON string</returns>
		public string ToJson()
		{
			return JsonConvert.SerializeObject(this);
		}

		/// <summary>
		/// Deserialize
		/// </summary>
		/// <param name="input">Input JSON string</param>
		/// <returns>Result obj instance</returns>
		public static IpRange FromJson(string input)
		{
            return JsonConvert.DeserializeObject<IpRange>(input);
        }

        /// <summary>
        /// Return curret ip set as string
        /// </summary>
        /// <returns>Range string</returns>
        public override string ToString()
        {
            return this.ToCidrString();
        }

        /// <summary>
        /// Return curret ip set as range string
        /// </summary>
        /// <returns>Range string</returns>
        public string ToRangeString()
        {
            var firstIpAddress = IpAddressHelper.GetIpAddress(this.Start, UsesIPv6);
            var lastIpAddress = IpAddressHelper.GetIpAddress(this.End, UsesIPv6);

            if (!IsRange)
                return string.Format("{0}", firstIpAddress);

            return string.Format("{0}-{1}", firstIpAddress, lastIpAddress);
        }

        /// <summary>
        /// Return curret ip set as CIDR string
        /// </summary>
        /// <returns>CIDR string</returns>
        public string ToCidrString()
        {
            var firstIpAddress = IpAddressHelper.GetIpAddress(this.Start, UsesIPv6);

            if (!IsRange)
                return $"{firstIpAddress}";

            return $"{firstIpAddress}/{this.PrefixLength}";
        }

        /// <summary>
		/// Parse IP address from the string
		/// </summary>
		/// <param name="ip">String expression - IP address or IP range</param>
		/// <returns>IP address objects</returns>
		public static IpRange Parse(string ip)
        {
            if (string.IsNullOrWhiteSpace(ip))
                return Empty;

            var ip2 = ip.Trim();

            if (TryParseCidr(ip2, out var firstIpAddress, out var lastIpAddress))
                return new IpRange(firstIpAddress, lastIpAddress);

            if (TryParseRange(ip2, out firstIpAddress, out lastIpAddress))
                return new IpRange(firstIpAddress, lastIpAddress);

            if (IPAddress.TryParse(ip2, out var ip3))
                return new IpRange(ip3);

            // Unparseable text yields an empty set, not an exception. Callers can check
            // HasAddresses.
            return Empty;
        }

        /// <summary>
        /// Parse a CIDR range string into its first and last IP address
        /// </summary>
        /// <param name="cidrRange">CIDR range string</param>
        /// <param name="firstAddress">First address in set</param>
        /// <param name="lastAddress">Last address of the set</param>
        private static bool TryParseCidr(string cidrRange, out IPAddress firstAddress, out IPAddress lastAddress)
        {
            firstAddress = lastAddress = null;

            if (string.IsNullOrWhiteSpace(cidrRange))
                return false;

            var values = cidrRange.Trim().Split('/');

            if (values.Length != 2)
                return false;

            var ipString = values[0].Trim();
            var cidrChunk = values[1].Trim();

            if (!IPAddress.TryParse(ipString, out firstAddress) || !int.TryParse(cidrChunk, out var val))
                return false;

            var bytes = firstAddress.GetAddressBytes();

            // The mask width follows the address family: 4 bytes give 32 bits and 16 bytes give
            // 128 bits.
            var mask = bytes.Length == 4 ? 32 : 128;

            if (val < 0 || val > mask)
                return false;

            var maskBytes = new byte[bytes.Length];
            // For example, val = 20 gives two full 255 bytes and then 255 << 4 = 0xF0, a mask of
            // 255.255.240.0.
            var bytesToFill = val / 8;
            var bitsToFill = val % 8;

            for (var i = 0; i < bytesToFill; i++)
            {
                maskBytes[i] = 255;
            }

            // A partial byte exists only when val is not a multiple of 8. In that case bytesToFill
            // is below the array length, so /32 and /128 never index past the end.
            if (bitsToFill > 0)
                maskBytes[bytesToFill] = (byte)(255 << (8 - bitsToFill));

            var startingIp = new byte[bytes.Length];
            var lastIp = new byte[bytes.Length];

            for (var j = 0; j < bytes.Length; j++)
            {
                startingIp[j] = (byte)(bytes[j] & maskBytes[j]);
                // The inverted mask sets every host bit. A /32 or /128 gives first == last, which
                // Initialize stores as a single address.
                lastIp[j] = (byte)(bytes[j] | ~maskBytes[j]);
            }

            firstAddress = new IPAddress(startingIp);
            lastAddress = new IPAddress(lastIp);
            return true;
        }

        /// <summary>
        /// Parse a range string into its first and last IP address
        /// </summary>
        /// <param name="range">Range string</param>
        /// <param name="firstAddress">First address in set</param>
        /// <param name="lastAddress">Last address of the set</param>
        private static bool TryParseRange(string range, out IPAddress firstAddress, out IPAddress lastAddress)
        {
            firstAddress = lastAddress = null;

            if (string.IsNullOrWhiteSpace(range))
                return false;

            // Plain IPv6 text has no '-', so splitting on it separates only the two ends.
            var values = range.Trim().Split('-');

            if (values.Length != 2)
                return false;

            var firstIpAddress = values[0].Trim();
            var lastIpAddress = values[1].Trim();

            if (!IPAddress.TryParse(firstIpAddress, out firstAddress))
                return false;

            if (!IPAddress.TryParse(lastIpAddress, out lastAddress))
                return false;

            // Both ends must be the same family, and the last may not be below the first. Equal
            // ends are accepted and become a single address.
            if (firstAddress.AddressFamily != lastAddress.AddressFamily)
                return false;

            var firstAddressInt = IpAddressHelper.ToAddressValue(firstAddress);
            var lastAddressInt = IpAddressHelper.ToAddressValue(lastAddress);

            return lastAddressInt >= firstAddressInt;
        }

        /// <summary>
        /// Parse a URI string to an IP set
        /// </summary>
        /// <param name="uri">uri string like "8.8.8.8/32" or a host name</param>
        /// <returns>IP set apply to this uri</returns>
        public static IpRange ParseHost(string uri)
        {
            if (TryParseCidr(uri, out var firstIpAddress, out var lastIpAddress))
                return new IpRange(firstIpAddress, lastIpAddress);

            if (Uri.TryCreate("http://" + uri, UriKind.Absolute, out var uri2))
            {
                if (IPAddress.TryParse(uri2.Host, out var ip4))
                {
                    return new IpRange(ip4);
                }
            }

            return Parse(uri);
        }

        /// <summary>
        /// Convertor for Json serialize
        /// </summary>
        private class IpRangeJsonConverter : JsonConverter
		{

			/// <summary>
			/// Write json
			/// </summary>
			/// <param name="writer">Writer</param>
			/// <param name="value">Value</param>
			/// <param name="serializer">Serializer</param>
			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
                var range = (IpRange) value;

                writer.WriteStartObject();
                writer.WritePropertyName("range");
                // The stored form is {"range":[a,b,c,d]}. The first two numbers belong to Start
                // and the last two to End.
                serializer.Serialize(writer, new ulong[]
                {
                    range.Start.cc, range.Start.cd,
                    range.End.cc, range.End.cd
                });
                writer.WriteEndObject();
            }

            /// <summary>
            /// Read json
            /// </summary>
            /// <param name="reader">Reader</param>
            /// <param name="objectType">Object type</param>
            /// <param name="existingValue">Value</param>
            /// <param name="serializer">Serializer</param>
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
                var ost = JObject.Load(reader);
                // The first property is read whatever its name. Its value must hold at least four
                // numbers.
                var values = ost.Properties().First().Value;
                SortKey.k(out var begin, (ulong)values[0], (ulong)values[1]);
                SortKey.k(out var end, (ulong)values[2], (ulong)values[3]);

                // Building through the constructor recomputes the prefix length, so it is never
                // stored in JSON.
                return new IpRange(begin, end);
            }

            /// <summary>
            /// Determines whether this instance can convert the specified object type.
            /// </summary>
            /// <param name="objectType">Type of the object.</param>
            public override bool CanConvert(Type objectType)
			{
				return typeof(IpRange).IsAssignableFrom(objectType);
			}
        }
    }
}

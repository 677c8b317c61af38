/*
 * Represents one address entry, which is either an IP range or, when the given text does not parse
 * as addresses, a normalized host name, together with an optional comment and optional creation
 * and expiry times. Entries are built from text by the constructor, from an XML fragment by
 * FromXml, or from JSON by the nested converter that the attribute attaches; the same converter
 * writes them back. IsAcceptable and NormalizeHost validate the host-name form, and Matches tests
 * a range against a range-form entry. Equality compares every field, with host names compared
 * case-insensitively, and the hash follows the same rules.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Configuration
{
    [JsonConverter(typeof(HostEntryConverter))]
    internal class HostEntry
    {
        /// <summary>
        /// Starts from IpRange.Empty so that a newly constructed entry does not hold a null range.
        /// </summary>
        public IpRange Range = IpRange.Empty;

        public string Comment;

        public string Host;
        public DateTime? Created;
        public DateTime? Expires;

        public HostEntry()
        {
        }

        public HostEntry( string address, string comment )
        {
            // The text is parsed as a range first. Host is only filled when the range has no
            // addresses, and NormalizeHost can still return null for invalid text, which leaves
            // the entry with neither form.
            Range = IpRange.Parse( address );
            Host = Range.HasAddresses ? null : NormalizeHost( address );
            // The comment is trimmed and a null comment stays null.
            Comment = comment != null ? comment.Trim() : null;
        }

        /// <summary>
        /// Expiry is inclusive, so an entry whose Expires equals nowUtc already counts as expired.
        /// An entry without Expires never expires. Expires is stored in UTC when read from JSON, so
        /// nowUtc should be in UTC too.
        /// </summary>
        public bool IsExpiredAt( DateTime nowUtc ) => Expires.HasValue && Expires.Value <= nowUtc;

        /// <summary>
        /// Returns <see cref="Host"/> if specified, otherwise the address range as text.
        /// </summary>
        /// <returns></returns>
        public string Address => Host ?? Range.ToRangeString();

        /// <summary>
        /// A range-form entry is acceptable when its range has addresses. A host-form entry is
        /// acceptable only when hosts are allowed, the range is empty and the host still
        /// normalizes.
        /// </summary>
        public bool IsAcceptable( bool allowHost )
        {
            if ( Range == null )
                return false;

            if ( Host == null )
                return Range.HasAddresses;

            return allowHost && !Range.HasAddresses && NormalizeHost( Host ) != null;
        }

        /// <summary>
        /// Normalizes host name to use ASCII notation and lower case.
        /// Returns <c>null</c> if host name is invalid.
        /// </summary>
        /// <param name="value">Host name to normalize.</param>
        /// <returns>ASCII notation of host name or <c>null</c> if it's invalid.</returns>
        public static string NormalizeHost( string value )
        {
            // Null, empty or whitespace-only input is rejected at once.
            if ( string.IsNullOrWhiteSpace( value ) )
                return null;

            // IdnMapping.GetAscii throws ArgumentException for labels it cannot map, and the catch
            // below turns that into null.
            try
            {
                // First, trim the value and remove dot in the end.
                string host = value.Trim();
                // Only one trailing dot is removed. "Example.com." becomes "example.com" after
                // lower-casing, while "a.com.." keeps a dot, leaves an empty last label and is
                // rejected by the label check.
                if ( host.EndsWith( ".", StringComparison.Ordinal ) )
                    host = host.Substring( 0, host.Length - 1 );

                // Convert host name into ASCII (RFC 3490).
                string result = new IdnMapping().GetAscii( host ).ToLowerInvariant();

                // Check host name with respect to RFC 1034.
                if ( result.Length > 253 || !result.Contains( "." ) )
                    return null;

                // All "labels" should be 1 to 63 chars of letters, digits and hyphens, not starting or ending with a hyphen.
                string[] labels = result.Split( '.' );
                // For example, "-abc.com" fails because a label starts with a hyphen, and
                // "a_b.com" fails because of the underscore.
                if ( labels.Any( l => l.Length == 0 || l.Length > 63 || l[0] == '-' || l[l.Length - 1] == '-' ||
                    l.Any( c => !( ( c >= 'a' && c <= 'z' ) || ( c >= '0' && c <= '9' ) || c == '-' ) ) ) )
                    return null;

                // Last "label" can't be numeric.
                string tld = labels.Last();
                if ( !tld.Any( c => c >= 'a' && c <= 'z' ) )
                    return null;

                return result;
            }
            catch ( ArgumentException )
            {
                // Probably a Punycode error (RFC 3490 restrictions, etc).
                return null;
            }
        }

        /// <summary>
        /// Host-form entries never match. A range-form entry matches when the given networks equal
        /// its range or lie inside it.
        /// </summary>
        public virtual bool Matches( IpRange networks )
        {
            if ( Host == null )
                return networks == Range || Range.Contains( networks );

            return false;
        }

        public override bool Equals( object obj )
        {
            if ( obj is null )
                return false;
            if ( ReferenceEquals( this, obj ) )
                return true;
            // Equals requires exactly the same runtime type, while IsEqualTo and the == operator
            // skip that check.
            if ( obj.GetType() != GetType() )
                return false;

            return FieldsEqual( (HostEntry)obj );
        }

        public bool IsEqualTo( HostEntry obj )
        {
            if ( obj is null )
                return false;
            if ( ReferenceEquals( this, obj ) )
                return true;

            return FieldsEqual( obj );
        }

        private bool FieldsEqual( HostEntry obj )
        {
            // Comments are compared ordinally and case-sensitively, unlike host names.
            return Range == obj.Range && string.Equals( Host, obj.Host, StringComparison.OrdinalIgnoreCase ) && string.Equals( Comment, obj.Comment ) && Created == obj.Created && Expires == obj.Expires;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Uses FNV-style constants. Host is hashed with the ordinal ignore-case comparer
                // so entries that are equal by FieldsEqual get the same hash.
                int hash = (int)2166136261;
                hash = ( hash * 16777619 ) ^ ( Range is null ? 0 : Range.GetHashCode() );
                hash = ( hash * 16777619 ) ^ ( Comment is null ? 0 : Comment.GetHashCode() );
                hash = ( hash * 16777619 ) ^ ( Host is null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode( Host ) );
                hash = ( hash * 16777619 ) ^ ( Created.GetHashCode() );
                hash = ( hash * 16777619 ) ^ ( Expires.GetHashCode() );
                return hash;
            }
        }

        /// <summary>
        /// Two nulls are equal. A non-null left side compared with null is false because IsEqualTo
        /// returns false.
        /// </summary>
        public static bool operator ==( HostEntry _set1, HostEntry _set2 ) => _set1 is null ? _set2 is null : _set1.IsEqualTo( _set2 );
        public static bool operator !=( HostEntry _set1, HostEntry _set2 ) => !( _set1 == _set2 );

        /// <summary>
        /// Reads one XML element into an entry. Every failure is reported through Notifier and
        /// returns null, never a partial entry.
        /// </summary>
        public static HostEntry FromXml( string xml )
        {
            var retval = new HostEntry();
            try
            {
                var node = SafeXmlDocument.FromXml( xml ).RootElement;
                // The comment element holds Base64-encoded UTF-8 text.
                if ( node[StringDecoder.dna( 1817 )] != null )
                    retval.Comment = Encoding.UTF8.GetString( Convert.FromBase64String( node[StringDecoder.dna( 1817 )].InnerText ) );
                // The address comes from the first of two element names, falling back to the
                // second.
                string value = node[StringDecoder.dna( 1809 )]?.InnerText ?? node[StringDecoder.dna( 1834 )]?.InnerText;
                if ( value.Contains( "/" ) )
                {
                    if ( !IPAddress.TryParse( value.Replace( "/", ".0/" ), out var newAddress ) ||
                        !IPAddress.TryParse( value.Replace( "/", ".255/" ), out var broadcast ) )
                    {
                        Notifier.Notify( "Address not recognized. Skipped:" + value );
                        return null;
                    }

                    retval.Range = new IpRange( newAddress, broadcast );
                }
                else
                {
                    if ( !IPAddress.TryParse( value, out var address ) )
                    {
                        Notifier.Notify( "Address not recognized. Skipped:" + value );
                        return null;
                    }

                    // An optional end element turns the address into a range. If it is missing or
                    // cannot be parsed, the entry holds only the single address.
                    string end = node[StringDecoder.dna( 1695 )]?.InnerText;
                    if ( IPAddress.TryParse( end, out var endAddress ) )
                    {
                        SortKey from = IpAddressHelper.ToAddressValue( address ),
                            to = IpAddressHelper.ToAddressValue( endAddress );

                        // Bounds are compared as SortKey values, and a reversed range is rejected
                        // rather than swapped.
                        if ( from > to )
                        {
                            Notifier.Notify( string.Format( "Invalid network range. From: {0}, to: {1}. Skipped", address, endAddress ) );
                            return null;
                        }

                        retval.Range = new IpRange( from, to );
                    }
                    else
                    {
                        retval.Range = new IpRange( address );
                    }
                }
            }
            catch ( Exception e )
            {
                // Any exception, including XML parse errors, is reported together with the whole
                // input and yields null.
                Notifier.Notify( string.Format( "Invalid xml '{0}'. {1}", xml, e ) );
                return null;
            }

            return retval;
        }

        private class HostEntryConverter : JsonConverter
        {
            public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer )
            {
                HostEntry s = (HostEntry)value;

                writer.WriteStartObject();
                // "Networks" holds a two-element array of range and comment. The later properties
                // are written only when set, and dates are converted to UTC.
                writer.WritePropertyName( "Networks" );
                serializer.Serialize( writer, new object[] { s.Range, s.Comment } );

                if ( s.Host != null )
                {
                    writer.WritePropertyName( "Host" );
                    writer.WriteValue( s.Host );
                }

                if ( s.Created.HasValue )
                {
                    writer.WritePropertyName( "TempFromUtc" );
                    writer.WriteValue( s.Created.Value.ToUniversalTime() );
                }

                if ( s.Expires.HasValue )
                {
                    writer.WritePropertyName( "ExpiresUtc" );
                    writer.WriteValue( s.Expires.Value.ToUniversalTime() );
                }

                writer.WriteEndObject();
            }

            public override object ReadJson( JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer )
            {
                JObject o = JObject.Load( reader );

                // When "Networks" is absent, the value of the first property is used, so the
                // object must have at least one property.
                JToken networks = o["Networks"] ?? o.Properties().First().Value;

                var item = new HostEntry
                {
                    Range = networks[0].ToObject<IpRange>(),
                    Comment = (string)networks[1],
                    Host = (string)o["Host"]
                };

                var fromDate = (DateTime?)o["TempFromUtc"];
                // Dates read back are normalized to UTC, matching what WriteJson emits.
                item.Created = fromDate.HasValue ? fromDate.Value.ToUniversalTime() as DateTime? : null;

                var toDate = (DateTime?)o["ExpiresUtc"];
                item.Expires = toDate.HasValue ? toDate.Value.ToUniversalTime() as DateTime? : null;

                return item;
            }

            public override bool CanConvert( Type objectType )
            {
                // Also accepts types derived from HostEntry.
                return typeof( HostEntry ).IsAssignableFrom( objectType );
            }
        }
    }
}

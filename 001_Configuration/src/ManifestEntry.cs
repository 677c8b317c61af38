/*
 * Describes one manifest entry and converts it to and from a key-value dictionary, JSON text and
 * XML text. ToDictionary feeds ToJson, and PackageManifest also uses it to embed entries. FromJson
 * and ParseXml rebuild entries, and Parse chooses between them by the first character. The writers
 * leave out empty strings and arrays, sizes of zero or below, and a MinValue timestamp. The
 * readers leave a field at its default when its key is absent. Equality and hashing share the same
 * five fields: name, location, both sizes and timestamp.
 */
using System;


using System.Linq;

using System.Text;

using System.Xml;



using Newtonsoft.Json;

using Newtonsoft.Json.Linq;



namespace Configuration

{
    /// <summary>

    /// Represents a manifest entry (name, location, tags, rules, sizes, timestamp).

    /// </summary>

    public class ManifestEntry

    {

        /// <summary>

        /// The prefix of the full name.

        /// </summary>

        public static readonly string Prefix = StringLookup.Get(0x1ADB);



        /// <summary>

        /// The entry name.

        /// </summary>

        public string Name = string.Empty;



        /// <summary>

        /// The entry location.

        /// </summary>

        public string Location = string.Empty;



        /// <summary>

        /// The entry tags.

        /// </summary>

        public string[] Tags = new string[0];



        /// <summary>

        /// The entry rules.

        /// </summary>

        public ManifestRule[] Rules = new ManifestRule[0];



        /// <summary>

        /// The file size.

        /// </summary>

        public long FileSize;



        /// <summary>

        /// The compressed size.

        /// </summary>

        public long CompressedSize;



        /// <summary>

        /// The timestamp.

        /// </summary>

        public DateTime Timestamp = DateTime.MinValue;



        /// <summary>

        /// Gets the full name of the entry.

        /// </summary>

        public string FullName { get { return Prefix + this.Name; } }



        /// <summary>

        /// Gets the key-value dictionary that represents a JSON.

        /// </summary>

        public System.Collections.Generic.Dictionary<string, object> ToDictionary()
        {
            // Keys are added only for set values, so a fresh entry yields an empty dictionary.
            // Tags and Rules go in as their arrays, and the timestamp as the ToBinary long that
            // FromJson turns back with FromBinary.
            var dic = new System.Collections.Generic.Dictionary<string, object>();

            if (!string.IsNullOrEmpty(this.Name))

                dic.Add(StringLookup.Get(0x1F4E), this.Name);



            if (!string.IsNullOrEmpty(this.Location))

                dic.Add(StringLookup.Get(0x1E09), this.Location);



            if (!Enumerables.IsNullOrEmpty(this.Tags))

                dic.Add(StringLookup.Get(0x1E0C), this.Tags);



            if (!Enumerables.IsNullOrEmpty(this.Rules))

                dic.Add(StringLookup.Get(0x1E03), this.Rules);



            // Sizes of zero or below are omitted, so a negative size reads back as zero.
            if (this.FileSize > 0)

                dic.Add(StringLookup.Get(0x1E05), this.FileSize);



            if (this.CompressedSize > 0)

                dic.Add(StringLookup.Get(0x1E18), this.CompressedSize);



            if (this.Timestamp != DateTime.MinValue)

                dic.Add(StringLookup.Get(0x1E3C), this.Timestamp.ToBinary());



            return dic;
        }



        /// <summary>

        /// Creates an entry from the specified JSON object.

        /// </summary>

        /// <param name="json">

        /// The json.

        /// </param>

        public static ManifestEntry FromJson(JObject json)

        {

            // Starting from a new entry keeps the field defaults for every key the object lacks.
            ManifestEntry result = new ManifestEntry();



            JToken name;
            if (json.TryGetValue(StringLookup.Get(0x1DC5), out name))
                result.Name = name.ToString();



            JToken location;
            if (json.TryGetValue(StringLookup.Get(0x1DDF), out location))
                result.Location = location.ToString();



            JToken tags;
            // Each tag token is reduced to its text, while rules below are deserialized by
            // Json.NET as a ManifestRule array.
            if (json.TryGetValue(StringLookup.Get(0x1DD2), out tags))
                result.Tags = tags.Select(tag => tag.ToString()).ToArray();



            JToken rules;
            if (json.TryGetValue(StringLookup.Get(0x1DD4), out rules))
                result.Rules = rules.ToObject<ManifestRule[]>();



            JToken fileSize;
            // The explicit long casts throw when the token cannot be converted, and nothing here
            // catches that, unlike ParseXml.
            if (json.TryGetValue(StringLookup.Get(0x1DEF), out fileSize))
                result.FileSize = (long)fileSize;



            JToken compressedSize;
            if (json.TryGetValue(StringLookup.Get(0x1DE2), out compressedSize))
                result.CompressedSize = (long)compressedSize;



            JToken timestamp;
            // FromBinary restores both the ticks and the DateTimeKind that ToBinary packed into
            // the long.
            if (json.TryGetValue(StringLookup.Get(0x1DE1), out timestamp))
                result.Timestamp = DateTime.FromBinary((long)timestamp);



            return result;
        }



        /// <summary>

        /// Returns a JSON presentation of this instance.

        /// </summary>

        public string ToJson() { return Newtonsoft.Json.JsonConvert.SerializeObject(this.ToDictionary()); }



        /// <summary>

        /// Returns an XML presentation of this instance.

        /// </summary>

        public string ToXml()
        {
            // Wraps the fields in fixed opening and closing markup and writes each set field as a
            // child through one format string. Tags are joined into a single value that ParseXml
            // splits with SplitComma. Rules have no XML form here.
            var builder = new StringBuilder();

            builder.Append(StringLookup.Get(0x1D93));



            if (!string.IsNullOrEmpty(this.Name))

                builder.AppendFormat(StringLookup.Get(0x1DAA), StringLookup.Get(0x1DBD), this.Name);



            if (!string.IsNullOrEmpty(this.Location))

                builder.AppendFormat(StringLookup.Get(0x1DAA), StringLookup.Get(0x1C7D), this.Location);



            if (!Enumerables.IsNullOrEmpty(this.Tags))

                builder.AppendFormat(StringLookup.Get(0x1DAA), StringLookup.Get(0x1C70), string.Join(StringLookup.Get(0x1C77), this.Tags));



            if (this.FileSize > 0)

                builder.AppendFormat(StringLookup.Get(0x1DAA), StringLookup.Get(0x1C2B), this.FileSize);



            if (this.CompressedSize > 0)

                builder.AppendFormat(StringLookup.Get(0x1DAA), StringLookup.Get(0x1C2E), this.CompressedSize);



            if (this.Timestamp != DateTime.MinValue)
                builder.AppendFormat(StringLookup.Get(0x1DAA), StringLookup.Get(0x1C3F), this.Timestamp.ToBinary());



            builder.Append(StringLookup.Get(0x1C31));

            return builder.ToString();

        }



        /// <summary>

        /// Deserializes the specified string.

        /// </summary>

        /// <param name="str">

        /// The string that represents a serialized instance.

        /// </param>

        /// <exception cref="ArgumentNullException">

        /// The specified string is null or empty.

        /// </exception>

        public static ManifestEntry Parse(string str)
        {
            // Null and empty input both throw here, before str[0] could fail on an empty string.
            if (string.IsNullOrEmpty(str))

                throw new ArgumentNullException(StringLookup.Get(0x1BE1));



            // Only the first character selects the format, and nothing is trimmed. Text starting
            // with '{' goes to JSON and text starting with '<' goes to XML. Input with leading
            // whitespace, such as " {}", throws NotSupportedException with the input appended to
            // the message.
            if ('{' == str[0])
                return FromJson(JsonConvert.DeserializeObject<JObject>(str));
            else if ('<' == str[0])

                return ParseXml(str);

            else

                throw new NotSupportedException(StringLookup.Get(0x1B46) + str);



        }



        /// <summary>

        /// Parses XML.

        /// </summary>

        public static ManifestEntry ParseXml(string str)

        {
            ManifestEntry result = new ManifestEntry();


            // Any parse error is caught and reported through Notifier.Notify, and the partly
            // filled entry is still returned. If the file size text is not a number, for example,
            // name, location and tags are already set, while both sizes and the timestamp keep
            // their defaults.
            try
            {
                XmlElement element = SafeXmlDocument.FromXml(str).RootElement;

                XmlElement name = element[StringLookup.Get(0x1B7F)];

                if (name != null)

                    result.Name = name.InnerText;



                XmlElement location = element[StringLookup.Get(0x1B70)];

                if (location != null)

                    result.Location = location.InnerText;



                XmlElement tags = element[StringLookup.Get(0x1B2A)];

                if (tags != null)

                    result.Tags = StringExtensions.SplitComma(tags.InnerText);



                XmlElement fileSize = element[StringLookup.Get(0x1B29)];

                if (fileSize != null)
                    result.FileSize = long.Parse(fileSize.InnerText);

                XmlElement compressedSize = element[StringLookup.Get(0x1B2C)];

                if (compressedSize != null)
                    result.CompressedSize = long.Parse(compressedSize.InnerText);

                XmlElement timestamp = element[StringLookup.Get(0x1B23)];

                if (timestamp != null)

                    result.Timestamp = DateTime.FromBinary(long.Parse(timestamp.InnerText));

            }

            catch (Exception ex)
            {
                Notifier.Notify(string.Format(StringLookup.Get(0x1B27), ex, str));
            }



            return result;
        }



        /// <summary>

        /// Whether the specified object is equal to this one.

        /// </summary>

        public override bool Equals(object compared)

        {

            // The runtime types must match exactly, so Equals never treats a derived instance as
            // equal to a plain ManifestEntry.
            if (compared == null || compared.GetType() != GetType())

                return false;



            if (object.ReferenceEquals(this, compared))

                return true;



            return this.EqualsCore((ManifestEntry)compared);

        }



        /// <summary>

        /// Whether the compared entry is equal to this one.

        /// </summary>

        public bool IsEqualTo(ManifestEntry compared)

        {

            // Unlike Equals, this skips the runtime type check, so == can report a derived entry
            // as equal.
            if (object.ReferenceEquals(compared, null))

                return false;



            if (object.ReferenceEquals(this, compared))

                return true;



            return this.EqualsCore(compared);

        }



        private bool EqualsCore(ManifestEntry compared)

        {

            // Tags and Rules are not compared, so entries that differ only there count as equal.
            // The static string.Equals is ordinal and case-sensitive.
            return string.Equals(this.Name, compared.Name)

                && string.Equals(this.Location, compared.Location)

                && this.FileSize == compared.FileSize

                && this.CompressedSize == compared.CompressedSize

                && DateTime.Equals(this.Timestamp, compared.Timestamp);

        }



        /// <summary>

        /// Gets a hash code of this instance.

        /// </summary>

        public override int GetHashCode()

        {

            // Hashes the same five fields as EqualsCore, so equal entries get equal hashes.
            // Unchecked lets the multiplications wrap around instead of throwing, and null strings
            // contribute zero.
            unchecked

            {

                int hash = (int)0x811C9DC5;

                hash = (hash * 0x01000193) ^ (this.Name != null ? this.Name.GetHashCode() : 0);

                hash = (hash * 0x01000193) ^ (this.Location != null ? this.Location.GetHashCode() : 0);

                hash = (hash * 0x01000193) ^ this.FileSize.GetHashCode();

                hash = (hash * 0x01000193) ^ this.CompressedSize.GetHashCode();

                hash = (hash * 0x01000193) ^ this.Timestamp.GetHashCode();

                return hash;

            }

        }



        public static bool operator ==(ManifestEntry first, ManifestEntry second)

        {

            // ReferenceEquals avoids calling this operator recursively. A non-null first operand
            // delegates to IsEqualTo; otherwise the result is true only when both operands are
            // null.
            if (!object.ReferenceEquals(first, null))

                return first.IsEqualTo(second);



            return object.ReferenceEquals(second, null);

        }



        public static bool operator !=(ManifestEntry first, ManifestEntry second)

        {

            return !(first == second);

        }

    }
}

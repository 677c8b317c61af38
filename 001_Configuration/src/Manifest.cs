/*
 * Holds a release description, a channel and a message, and converts them to and from JSON and XML
 * by overriding the four serialization hooks of SerializableBase. The writers emit only the parts
 * that are set: a non-default channel, a release, and a non-empty message. The release is
 * flattened through GetDictionary. The readers take each part when its key or element is present
 * and rebuild the release through Initialize. They pass Initialize a lookup delegate, so it does
 * not need to know whether values come from JSON or XML. The channel goes through SetKind.
 * PackageManifest builds on these hooks by calling them first.
 */
using System;

using System.IO;

using System.Text;

using System.Linq;

using System.Xml;

using System.Globalization;



using Newtonsoft.Json;

using Newtonsoft.Json.Linq;



namespace Configuration

{

    /// <summary>

    /// Represents a release manifest (release, message and channel).

    /// </summary>

    public class Manifest : SerializableBase

    {

        /// <summary>
        /// Threshold that both IsCurrent and Describe(Version) compare against. System.Version
        /// ordering counts unset components as lower, so 8.4 is below 8.4.0.
        /// </summary>
        private static readonly System.Version ApiVersion = new System.Version(8, 4, 0);



        /// <summary>

        /// The release description.

        /// </summary>

        public ReleaseInfo Release;



        /// <summary>

        /// The release channel.

        /// </summary>

        public Channel Kind;



        /// <summary>

        /// The release message.

        /// </summary>

        public string Message = string.Empty;



        /// <summary>

        /// Gets a value indicating whether this version is current.

        /// </summary>

        public bool IsCurrent { get { return base.Version >= ApiVersion; } }



        /// <summary>

        /// Gets the string that represents this instance.

        /// </summary>

        public string Describe() { return this.Describe(base.Version); }



        /// <summary>

        /// Gets the string that represents this instance for the specified version.

        /// </summary>

        /// <param name="version">

        /// The version.

        /// </param>

        public string Describe(System.Version version)

        {
            // Picks the contract level for the other Describe overload. 8.4.0 or any later
            // version, such as 9.0, gives Supported, while 8.3.9 or a two-part 8.4 gives None.
            return this.Describe(version >= ApiVersion ? ApiContractLevel.Supported : ApiContractLevel.None);
        }



        /// <summary>

        /// Reads the specified stream.

        /// </summary>

        public static Manifest Load(Stream stream) { return (Manifest)Load(typeof(Manifest), stream); }



        protected override void SerializeJson(System.Collections.Generic.Dictionary<string, object> json)

        {
            // The default channel is left out, and a reader that finds no key falls back to the
            // same default through SetKind.
            if (this.Kind != default(Channel))
                json.Add(StringLookup.Get(0x1F4A), (int)this.Kind);



            // The release is written as a nested object only when present, which keeps
            // GetDictionary from reading a null Release.
            if (this.Release != null)

                json.Add(StringLookup.Get(0x1F5C), this.GetDictionary());



            // Null and empty messages are both omitted, and the readers turn a missing message
            // into an empty string.
            if (!string.IsNullOrEmpty(this.Message))

                json.Add(StringLookup.Get(0x1F50), this.Message);

        }



        protected override void SerializeXml(StringBuilder builder)

        {
            if (this.Kind != default(Channel))
            {
                builder.AppendFormat(StringLookup.Get(0x1F69), StringLookup.Get(0x1F7E), (int)this.Kind);
            }



            if (this.Release != null)

            {

                // Release fields are wrapped in one enclosing element: it is opened here, each
                // dictionary pair is appended as a child through the shared format, and then it is
                // closed.
                builder.Append(value: '<').Append(StringLookup.Get(0x1F1C)).Append(value: '>');



                // Values are converted with the invariant culture, so numbers do not depend on
                // regional settings, and the 64-bit flag becomes True or False, which bool.Parse
                // accepts.
                foreach (var item in this.GetDictionary())

                    builder.AppendFormat(StringLookup.Get(0x1F69), item.Key, System.Security.SecurityElement.Escape(Convert.ToString(item.Value, System.Globalization.CultureInfo.InvariantCulture)));



                builder.Append(StringLookup.Get(0x1F17)).Append(StringLookup.Get(0x1F1C)).Append(value: '>');

            }



            if (!string.IsNullOrEmpty(this.Message))

            {
                builder.AppendFormat(StringLookup.Get(0x1F69), StringLookup.Get(0x1F28), System.Security.SecurityElement.Escape(this.Message));
            }

        }



        /// <summary>

        /// Gets the dictionary that represents the release.

        /// </summary>

        private System.Collections.Generic.Dictionary<string, object> GetDictionary()
        {
            // Produces the fields Initialize reads back. The revisions are joined into one string,
            // which Initialize splits on commas while dropping empty pieces. The edition revision
            // becomes its ToBinary long, which keeps the DateTimeKind for FromBinary.
            return new System.Collections.Generic.Dictionary<string, object>

            {

                { StringLookup.Get(0x1F23), this.Release.ProductName },

                { StringLookup.Get(0x1B8D), this.Release.CurrentVersion },

                { StringLookup.Get(0x1BA2), string.Join(StringLookup.Get(0x1BA0), this.Release.CurrentRevision) },

                { StringLookup.Get(0x1BA6), this.Release.CurrentDate },

                { StringLookup.Get(0x1BA4), this.Release.EditionId },

                { StringLookup.Get(0x1BBA), this.Release.EditionRevision.ToBinary() },

                { StringLookup.Get(0x1BB8), this.Release.Is64Bit }

            };

        }



        protected override void DeserializeJson(JObject json)
        {

            // The as cast means a release value that is not a JSON object is ignored, and the
            // existing Release is kept.
            JObject releaseObj = json[StringLookup.Get(0x1BBE)] as JObject;



            if (releaseObj != null)

                this.Initialize(delegate(string key) { object v = releaseObj[key]; return v == null ? null : v.ToString(); });



            object message = json[StringLookup.Get(0x188E)];

            this.Message = (message == null ? null : message.ToString()) ?? string.Empty;



            object kind = json[StringLookup.Get(0x1882)];

            // A missing or non-numeric channel reaches SetKind as null or unparsable text and
            // yields the default channel.
            this.SetKind(kind == null ? null : kind.ToString());

        }



        protected override void DeserializeXml(XmlElement xml)

        {

            // Mirrors DeserializeJson, taking each part from the first child element with that
            // name and reading its inner text.
            XmlElement releaseObj = xml[StringLookup.Get(0x189D)];
            if (releaseObj != null)
                this.Initialize(delegate(string key) { XmlElement v = releaseObj[key]; return v == null ? null : v.InnerText; });



            XmlElement messageElement = xml[StringLookup.Get(0x18B8)];

            this.Message = (messageElement == null ? null : messageElement.InnerText) ?? string.Empty;



            XmlElement kind = xml[StringLookup.Get(0x1857)];

            this.SetKind(kind == null ? null : kind.InnerText);

        }



        /// <summary>

        /// Sets the channel from the specified text.

        /// </summary>

        private void SetKind(string value)

        {

            int parsed;

            // Only the integers 1 and 2 are accepted. Anything else, such as null, "abc", "0" or
            // "3", falls back to default(Channel) instead of throwing.
            this.Kind = int.TryParse(value, out parsed) && (parsed == 2 || parsed == 1) ? (Channel)parsed : default(Channel);

        }



        /// <summary>

        /// Initializes the release with the specified get value function.

        /// </summary>

        private void Initialize(Func<string, string> getValue)
        {
            // Replaces any earlier release, with the markers taken from defaults rather than from
            // input. A missing revision list or edition id becomes empty, and the name and version
            // may stay null. The date, edition revision and 64-bit flag go through long.Parse and
            // bool.Parse, which throw when the value is missing or malformed. The edition revision
            // is converted to UTC.
            this.Release = new ReleaseInfo()
            {
                ApiMarker = DefaultApiMarker,
                SubMarker = DefaultSubMarker,

                ProductName = getValue(StringLookup.Get(0x1864)),

                CurrentVersion = getValue(StringLookup.Get(0x187A)),

                CurrentRevision = (getValue(StringLookup.Get(0x1802)) ?? string.Empty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries),

                CurrentDate = long.Parse(getValue(StringLookup.Get(0x1800)), CultureInfo.InvariantCulture),

                EditionId = getValue(StringLookup.Get(0x1806)) ?? string.Empty,

                EditionRevision = DateTime.FromBinary(long.Parse(getValue(StringLookup.Get(0x1804)), CultureInfo.InvariantCulture)).ToUniversalTime(),

                Is64Bit = bool.Parse(getValue(StringLookup.Get(0x1825)))

            };

        }

    }

}

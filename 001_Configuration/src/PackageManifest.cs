/*
 * Extends Manifest with entries, labels, a mode, hidden and locked flags, and three rule lists.
 * Each serialization hook calls the Manifest version first and then adds its own keys, so the two
 * sets of keys must differ, because Dictionary.Add throws on a duplicate. The JSON hooks handle
 * every added field, while the XML hooks handle only entries, labels and mode. Both Load overloads
 * pass this type to the inherited Load(Type, ...) and cast the result.
 */
using System.IO;

using System.Text;

using System.Linq;

using System.Xml;



using Newtonsoft.Json.Linq;



namespace Configuration

{
    /// <summary>

    /// Represents a package manifest with its entries, labels and rules.

    /// </summary>

    public class PackageManifest : Manifest

    {

        /// <summary>

        /// The default instance.

        /// </summary>

        public static PackageManifest Default = new PackageManifest();



        public ManifestEntry[] Entries = new ManifestEntry[0];

        public string[] Labels = new string[0];

        public IpVersion Mode = IpVersion.Any;

        public bool IsHidden;

        public ManifestRule[] Includes = new ManifestRule[0];

        public ManifestRule[] Excludes = new ManifestRule[0];

        public bool IsLocked;

        public ManifestRule[] Overrides = new ManifestRule[0];



        /// <summary>

        /// Reads the specified string.

        /// </summary>

        public static PackageManifest Load(string str) { return (PackageManifest)Load(typeof(PackageManifest), str); }



        /// <summary>

        /// Reads the specified stream.

        /// </summary>

        public static new PackageManifest Load(Stream stream) { return (PackageManifest)Load(typeof(PackageManifest), stream); }



        protected override void SerializeXml(StringBuilder builder)

        {

            base.SerializeXml(builder);



            // The entries' XML fragments are concatenated with no separator inside one element,
            // since string.Join treats a null separator as empty.
            if (!Enumerables.IsNullOrEmpty(this.Entries))

                builder.AppendFormat(StringLookup.Get(0x1F4D), StringLookup.Get(0x1F54), string.Join(null, this.Entries.Select(entry => entry.ToXml())));



            if (!Enumerables.IsNullOrEmpty(this.Labels))

                builder.AppendFormat(StringLookup.Get(0x1F4D), StringLookup.Get(0x1F6A), string.Join(StringLookup.Get(0x1F78), this.Labels));



            // Mode is written as its integer value, and only when it differs from Any.
            if (IpVersion.Any != this.Mode)

                builder.AppendFormat(StringLookup.Get(0x1F4D), StringLookup.Get(0x1F72), (int)this.Mode);

        }



        protected override void SerializeJson(System.Collections.Generic.Dictionary<string, object> json)

        {

            base.SerializeJson(json);



            // Entries are added as a lazy Select of ToDictionary results, which runs only when the
            // sequence is enumerated.
            if (!Enumerables.IsNullOrEmpty(this.Entries))

                json.Add(StringLookup.Get(0x1F2A), this.Entries.Select(entry => entry.ToDictionary()));



            if (!Enumerables.IsNullOrEmpty(this.Labels))

                json.Add(StringLookup.Get(0x1F2C), this.Labels);



            if (IpVersion.Any != this.Mode)

                json.Add(StringLookup.Get(0x1C33), (int)this.Mode);



            // Flags are written only when true, and an absent flag keeps its default of false when
            // read.
            if (this.IsHidden)

                json.Add(StringLookup.Get(0x1BCB), true);



            // Rule lists are written only when they hold at least one rule.
            if (this.Includes.Any())

                json.Add(StringLookup.Get(0x1BCE), this.Includes);



            if (this.Excludes.Any())

                json.Add(StringLookup.Get(0x1BCC), this.Excludes);



            if (this.IsLocked)

                json.Add(StringLookup.Get(0x1BC2), true);



            if (this.Overrides.Any())

                json.Add(StringLookup.Get(0x1BC1), this.Overrides);

        }



        protected override void DeserializeXml(XmlElement settingsElement)
        {
            base.DeserializeXml(settingsElement);



            // Each child node of the entries element is reparsed from its OuterXml through
            // ManifestEntry.Parse, which sends text starting with '<' to ParseXml.
            if (settingsElement[StringLookup.Get(0x1B8F)] != null)
                this.Entries = settingsElement[StringLookup.Get(0x1B8F)].ChildNodes.Cast<XmlNode>().Select(node => ManifestEntry.Parse(node.OuterXml)).ToArray();



            if (settingsElement[StringLookup.Get(0x1B83)] != null)

                this.Labels = StringExtensions.SplitComma(settingsElement[StringLookup.Get(0x1B83)].InnerText);



            // int.Parse throws on non-numeric text, and any integer is cast to IpVersion without
            // the range check that Manifest.SetKind applies to the channel.
            if (settingsElement[StringLookup.Get(0x1BAE)] != null)
                this.Mode = (IpVersion)int.Parse(settingsElement[StringLookup.Get(0x1BAE)].InnerText);

        }



        protected override void DeserializeJson(JObject settingsObj)
        {
            base.DeserializeJson(settingsObj);



            JToken entriesObj;
            if (settingsObj.TryGetValue(StringLookup.Get(0x18FA), out entriesObj))
                this.Entries = entriesObj.Select(token => ManifestEntry.FromJson((JObject)token)).ToArray();



            JToken labelsObj;
            if (settingsObj.TryGetValue(StringLookup.Get(0x18F8), out labelsObj))
                this.Labels = labelsObj.Select(token => token.ToString()).ToArray();



            JToken modeObj;
            if (settingsObj.TryGetValue(StringLookup.Get(0x18FF), out modeObj))
                this.Mode = (IpVersion)(int)modeObj;



            JToken hiddenObj;
            if (settingsObj.TryGetValue(StringLookup.Get(0x18FD), out hiddenObj))
                this.IsHidden = (bool)hiddenObj;



            JToken includesObj;
            if (settingsObj.TryGetValue(StringLookup.Get(0x18F0), out includesObj))
                this.Includes = includesObj.ToObject<ManifestRule[]>();



            JToken excludesObj;
            if (settingsObj.TryGetValue(StringLookup.Get(0x18F6), out excludesObj))
                this.Excludes = excludesObj.ToObject<ManifestRule[]>();



            JToken lockedObj;
            if (settingsObj.TryGetValue(StringLookup.Get(0x18F4), out lockedObj))
                this.IsLocked = (bool)lockedObj;



            JToken overridesObj;
            if (settingsObj.TryGetValue(StringLookup.Get(0x188B), out overridesObj))
                this.Overrides = overridesObj.ToObject<ManifestRule[]>();
        }

    }

}

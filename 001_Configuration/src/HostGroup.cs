/*
 * A named group of IP ranges with optional start and end times, a note and an enabled flag,
 * serialized by a private converter. The JSON names for the name and enabled properties come from
 * StringDecoder on both write and read, and the other fields use fixed names. Reading fills in
 * defaults for anything missing, so a partial object still produces a usable group.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Configuration
{
    [JsonConverter( typeof( HostGroupConverter ) )]
    internal sealed class HostGroup
    {
        public string Name;
        public DateTime? Starts;
        public DateTime? Ends;
        public string Note;
        public bool Enabled;
        /// <summary>
        /// An empty array by default, so a new group never has null Addresses.
        /// </summary>
        public IpRange[] Addresses = new IpRange[0];

        /// <summary>
        /// Serializes data to JSON format.
        /// </summary>
        private class HostGroupConverter : JsonConverter
        {
            public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer )
            {
                HostGroup group = (HostGroup)value;
                writer.WriteStartObject();

                writer.WritePropertyName( StringDecoder.dna( 1235 ) );
                writer.WriteValue( group.Name );

                writer.WritePropertyName( "Addresses" );
                serializer.Serialize( writer, group.Addresses );

                writer.WritePropertyName( "TmpBanFrom" );
                // Null start or end times are written as JSON null and read back as null.
                serializer.Serialize( writer, group.Starts );

                writer.WritePropertyName( "TmpBanTo" );
                serializer.Serialize( writer, group.Ends );

                writer.WritePropertyName( "Comment" );
                writer.WriteValue( group.Note );

                writer.WritePropertyName( StringDecoder.dna( 15931 ) );
                writer.WriteValue( group.Enabled );

                writer.WriteEndObject();
            }

            public override object ReadJson( JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer )
            {
                JObject o = JObject.Load( reader );
                return new HostGroup
                {
                    Name = (string)o[StringDecoder.dna( 15855 )],
                    Addresses = o["Addresses"]?.ToObject<IpRange[]>() ?? new IpRange[0],
                    Starts = o["TmpBanFrom"]?.ToObject<DateTime?>(),
                    Ends = o["TmpBanTo"]?.ToObject<DateTime?>(),
                    Note = (string)o["Comment"],
                    Enabled = ( (bool?)o[StringDecoder.dna( 15779 )] ).GetValueOrDefault()
                };
            }

            public override bool CanConvert( Type objectType )
            {
                return typeof( HostGroup ) == objectType;
            }
        }
    }
}

/*
 * Carries a list of host entries and optional groups as event arguments. Parse inspects the first
 * character. JSON goes to the private converter, and XML has each root node turned into an entry
 * by HostEntry.FromXml, with nodes that fail dropped silently. The converter writes groups only
 * when there are any, and reading restores an empty group array when they are absent.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Configuration
{
    [JsonConverter( typeof( HostListConverter ) )]
    internal sealed class HostListMessage : EventArgs
    {
        public HostEntry[] Hosts;

        public HostGroup[] Groups = new HostGroup[0];

        public HostListMessage()
        {
        }

        public HostListMessage( HostEntry[] hosts )
        {
            Hosts = hosts;
        }

        public string ToJson() => JsonConvert.SerializeObject( this );

        public static HostListMessage Parse( string json )
        {
            // An empty string is also rejected with ArgumentNullException.
            if ( string.IsNullOrEmpty( json ) )
                throw new ArgumentNullException( nameof( json ) );

            // Only the first character selects the format, so input with leading whitespace falls
            // to the NotSupportedException branch.
            switch ( json[0] )
            {
                case '{': return JsonConvert.DeserializeObject<HostListMessage>( json );
                case '<':
                    return new HostListMessage( SafeXmlDocument.FromXml( json ).RootNodes
                        .Select( n => HostEntry.FromXml( n.OuterXml ) )
                        .Where( e => e != null )
                        .ToArray() );
                default: throw new NotSupportedException( "Unrecognized format: " + json );
            }
        }

        private class HostListConverter : JsonConverter
        {
            public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer )
            {
                HostListMessage ba = (HostListMessage)value;
                writer.WriteStartObject();

                writer.WritePropertyName( StringDecoder.dna( 1510 ) );
                serializer.Serialize( writer, ba.Hosts );

                // Groups are left out when empty, which keeps output without groups to a single
                // property.
                if ( ba.Groups.Length > 0 )
                {
                    writer.WritePropertyName( StringDecoder.dna( 1417 ) );
                    serializer.Serialize( writer, ba.Groups );
                }

                writer.WriteEndObject();
            }

            public override object ReadJson( JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer )
            {
                JObject o = JObject.Load( reader );

                // Falls back to the first property's value when the expected hosts property is
                // missing.
                JToken hosts = o[StringDecoder.dna( 1457 )] ?? o.Properties().First().Value;

                return new HostListMessage( hosts.ToObject<HostEntry[]>() )
                {
                    Groups = o[StringDecoder.dna( 1373 )]?.ToObject<HostGroup[]>() ?? new HostGroup[0]
                };
            }

            public override bool CanConvert( Type objectType )
            {
                return typeof( HostListMessage ).IsAssignableFrom( objectType );
            }
        }
    }
}

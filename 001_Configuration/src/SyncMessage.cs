/*
 * A synchronization message with a request id, optional host entries, a nullable integer and a
 * text note, written and read by hand through JObject. Parse refuses any message whose request id
 * is not a GUID in the exact format given by StringDecoder. Entries are converted with HostEntry's
 * own converter in both directions.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Configuration
{
    internal sealed class SyncMessage : EventArgs
    {
        public string RequestId;
        public HostEntry[] Hosts;

        public int? Priority;

        public string Note;

        public string ToJson()
        {
            var o = new JObject
            {
                [StringDecoder.dna( 1523 )] = RequestId,
                ["InitiallyBanned"] = Priority,
                ["ApplicationVersion"] = Note
            };

            // "Banned" is omitted when Hosts is null, and Parse then returns null Hosts.
            if ( Hosts != null )
                o["Banned"] = JArray.FromObject( Hosts );

            return o.ToString();
        }

        public static SyncMessage Parse( string json )
        {
            JObject o = JObject.Parse( json );

            string requestId = (string)o[StringDecoder.dna( 1292 )];
            // A missing id is null, TryParseExact fails on it, and a FormatException is thrown.
            if ( !Guid.TryParseExact( requestId, StringDecoder.dna( 1306 ), out _ ) )
                throw new FormatException( StringDecoder.dna( 1304 ) );

            return new SyncMessage
            {
                RequestId = requestId,
                Hosts = o["Banned"]?.ToObject<HostEntry[]>(),
                Priority = (int?)o["InitiallyBanned"],
                Note = (string)o["ApplicationVersion"]
            };
        }
    }
}

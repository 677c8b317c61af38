/*
 * Options type with nothing to store: HasSettings is false, ToXml returns an empty string and
 * ToDictionary returns a new empty dictionary. Endpoint2.Create uses Create for NoneEndpoint.
 */
using System.Collections.Generic;

namespace Configuration
{
    internal sealed class DefaultOptions : EndpointOptions
    {
        public override bool HasSettings { get { return false; } }

        public override string ToXml() {
            return string.Empty;
        }

        public static DefaultOptions Create() => new DefaultOptions();

        public override Dictionary<string, object> ToDictionary() {
            return new Dictionary<string, object>();
        }
    }
}

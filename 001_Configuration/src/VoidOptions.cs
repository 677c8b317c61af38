/*
 * Options type with nothing to store: HasSettings is false, ToXml and ToDictionary return empty
 * results, and it has no Create because EmptyEndpoint constructs it directly.
 */
using System.Collections.Generic;

namespace Configuration
{
    internal sealed class VoidOptions : EndpointOptions
    {
        public override bool HasSettings { get { return false; } }

        public override string ToXml() {
            return string.Empty;
        }

        public override Dictionary<string, object> ToDictionary() {
            return new Dictionary<string, object>();
        }
    }
}

/*
 * Endpoint2 kind reporting AlertKind.hy, which starts with a default ProtocolOptions.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Configuration
{
    internal sealed class MapEndpoint : Endpoint2
    {
        public override AlertKind Type { get { return AlertKind.hy; } }

        public MapEndpoint() {
            this.Options = new ProtocolOptions();
        }
    }
}

/*
 * Endpoint2 kind reporting AlertKind.hw, which starts with an empty NullOptions options object.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Configuration
{
    internal sealed class SimpleEndpoint : Endpoint2
    {
        public override AlertKind Type { get { return AlertKind.hw; } }

        public SimpleEndpoint() {
            this.Options = new NullOptions();
        }
    }
}

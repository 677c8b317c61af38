/*
 * Endpoint2 kind reporting AlertKind.hx, which starts with an empty ZeroOptions options object.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Configuration
{
    internal sealed class PassthroughEndpoint : Endpoint2
    {
        public override AlertKind Type { get { return AlertKind.hx; } }

        public PassthroughEndpoint() {
            this.Options = new ZeroOptions();
        }
    }
}

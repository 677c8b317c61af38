/*
 * Endpoint2 kind reporting AlertKind.hv, which starts with an empty ClearOptions in place of null
 * options.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Configuration
{
    internal sealed class BareEndpoint : Endpoint2
    {
        public override AlertKind Type { get { return AlertKind.hv; } }

        public BareEndpoint() {
            this.Options = new ClearOptions();
        }
    }
}

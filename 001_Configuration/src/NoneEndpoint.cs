/*
 * Endpoint2 kind reporting AlertKind.hs; Endpoint2 also returns it as the fallback when parsing or
 * creation fails.
 */
using System;

namespace Configuration
{
    internal sealed class NoneEndpoint : Endpoint2
    {
        public override AlertKind Type { get { return AlertKind.hs; } }

        public NoneEndpoint() {
            this.Options = new DefaultOptions();
        }
    }
}

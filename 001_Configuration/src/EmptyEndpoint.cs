/*
 * Endpoint2 kind reporting AlertKind.hz; Endpoint2.Create returns it as constructed, so it keeps
 * the VoidOptions set here.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Configuration
{
    internal sealed class EmptyEndpoint : Endpoint2
    {
        public override AlertKind Type { get { return AlertKind.hz; } }

        public EmptyEndpoint() {
            this.Options = new VoidOptions();
        }
    }
}

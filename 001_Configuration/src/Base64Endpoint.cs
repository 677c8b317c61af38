/*
 * Endpoint2 kind reporting AlertKind.hu, which starts with an EncodedOptions holding its
 * field-default password.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Configuration
{
    internal sealed class Base64Endpoint : Endpoint2
    {
        public override AlertKind Type { get { return AlertKind.hu; } }

        public Base64Endpoint() {
            this.Options = new EncodedOptions();
        }
    }
}

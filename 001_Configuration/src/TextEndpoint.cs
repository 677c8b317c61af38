/*
 * Endpoint2 kind reporting AlertKind.ht, which starts with an empty BlankOptions.
 */
using System;

namespace Configuration
{
    internal sealed class TextEndpoint : Endpoint2
    {
        public override AlertKind Type { get { return AlertKind.ht; } }

        public TextEndpoint() {
            this.Options = new BlankOptions();
        }
    }
}

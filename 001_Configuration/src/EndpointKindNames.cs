/*
 * Builds one shared table that pairs each of the eight AlertKind values handled by
 * Endpoint2.Create with a second set of decoded strings, and passes it to the DatePicker base
 * along with AlertKind.dz and null.
 */
using System;
using System.Collections.Generic;

namespace Configuration
{
    internal sealed class EndpointKindNames : DatePicker<AlertKind>
    {
        public static EndpointKindNames Instance => instance.Value;

        private EndpointKindNames() : base(new Dictionary<AlertKind, string>()
        {
            [AlertKind.hs] = StringDecoder.dna(6289),
            [AlertKind.ht] = StringDecoder.dna(4810),
            [AlertKind.hz] = StringDecoder.dna(4806),
            [AlertKind.hu] = StringDecoder.dna(4822),
            [AlertKind.hy] = StringDecoder.dna(4835),
            [AlertKind.hv] = StringDecoder.dna(4863),
            [AlertKind.hw] = StringDecoder.dna(4739),
            [AlertKind.hx] = StringDecoder.dna(4782),
        }

        , AlertKind.dz, null) { }

        /// <summary>
        /// Lazy defers construction until Instance is first read, and its default thread-safety
        /// mode builds the table only once even under concurrent access.
        /// </summary>
        private static readonly Lazy<EndpointKindNames> instance = new Lazy<EndpointKindNames>(() => new EndpointKindNames());
    }
}

/*
 * Builds one shared table that pairs each of the eight AlertKind values handled by
 * Endpoint2.Create with a decoded display string, and passes it to the DatePicker base along with
 * AlertKind.dz and null.
 */
using System;
using System.Collections.Generic;

namespace Configuration
{
    internal sealed class AuthTypeNames : DatePicker<AlertKind>
    {
        public static AuthTypeNames Instance => instance.Value;

        private AuthTypeNames() : base(new Dictionary<AlertKind, string>()
        {
            [AlertKind.hs] = StringDecoder.dna(6278),
            [AlertKind.ht] = StringDecoder.dna(6319),
            [AlertKind.hz] = StringDecoder.dna(6332),
            [AlertKind.hu] = StringDecoder.dna(6212),
            [AlertKind.hy] = StringDecoder.dna(6251),
            [AlertKind.hv] = StringDecoder.dna(6264),
            [AlertKind.hw] = StringDecoder.dna(6170),
            [AlertKind.hx] = StringDecoder.dna(6203),
        }

        , AlertKind.dz, null) { }

        /// <summary>
        /// Lazy defers construction until Instance is first read, and its default thread-safety
        /// mode builds the table only once even under concurrent first reads.
        /// </summary>
        private static readonly Lazy<AuthTypeNames> instance = new Lazy<AuthTypeNames>(() => new AuthTypeNames());
    }
}

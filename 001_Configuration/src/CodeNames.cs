/*
 * Shared table, built eagerly when the type initializes, that maps the integers 1, 2 and 3 to
 * decoded strings and passes 0 and null to the DatePicker base.
 */
using System.Collections.Generic;

namespace Configuration
{
    internal sealed class CodeNames : DatePicker<int>
    {
        public static CodeNames Instance => instance;

        private CodeNames() : base(new Dictionary<int, string>
        {
            [1] = StringDecoder.dna(6210),
            [2] = StringDecoder.dna(5107),
            [3] = StringDecoder.dna(4995),
        }

        , 0, null)
        {
            // This runs after the base constructor, so it overrides whatever ignoreCase value the
            // base assigned.
            this.ignoreCase = false;
        }

        private static readonly CodeNames instance = new CodeNames();
    }
}

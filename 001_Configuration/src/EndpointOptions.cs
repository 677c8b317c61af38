/*
 * Contract that each options type implements: a HasSettings flag, plus XML and dictionary forms of
 * its settings.
 */
using System.Collections.Generic;

namespace Configuration
{
    internal abstract class EndpointOptions
    {
        public abstract bool HasSettings { get; }
        public abstract string ToXml();
        public abstract Dictionary<string, object> ToDictionary();
    }
}

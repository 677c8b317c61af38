using System;
using System.Collections.Generic;
using System.Linq;

namespace Configuration
{
    /// <summary>
    /// Lookup of string values by key.
    /// </summary>
    /// <typeparam name="TKey">Key type.</typeparam>
    class DatePicker<TKey> : LookupBase<TKey, string>
    {
        public DatePicker(Dictionary<TKey, string> dict, TKey nullKey, string defaultValue)
            : base(dict, nullKey, defaultValue)
        {
        }

        #region Public Properties

        /// <summary>
        /// Whether to throw an exception when a key or value isn't found.
        /// </summary>
        public Boolean throwOnMissing;
        /// <summary>
        /// Whether finding a key by its value ignores case.
        /// </summary>
        public Boolean ignoreCase;

        #endregion

        /// <summary>
        /// Gets the value of the dictionary at the specified Key.
        /// </summary>
        /// <param name="key">Key to retrieve value at.</param>
        public override string FindValue(TKey key)
        {
            // With throwOnMissing set, a missing key throws before the base method can return the
            // default.
            if (this.map.ContainsKey(key) == false && this.throwOnMissing)
                throw new Exception(string.Format(StringDecoder.dna(13097), key));

            return base.FindValue(key);
        }
        /// <summary>
        /// Gets the key of the dictionary at the specified Value.
        /// </summary>
        /// <param name="val">Value to retrieve key at.</param>
        public override TKey FindKey(string val)
        {
            // In the case-sensitive path, throwOnMissing has no effect. A miss returns defaultKey
            // from the base method.
            if (!this.ignoreCase)
                return base.FindKey(val);

            
            foreach (var item in this.map)
            {
                // Comparison uses invariant culture, ignoring case, so "ABC" matches "abc"
                // whatever the current culture is.
                if (item.Value.Equals(val, StringComparison.InvariantCultureIgnoreCase))
                    return item.Key;
            }

            // The exception is raised only after the whole map has been scanned with no match.
            if (this.throwOnMissing)
                throw new Exception(StringDecoder.dna(13016) + val);

            return this.defaultKey;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace Configuration
{
    /// <summary>
    /// A two-way map. Keys are looked up by hashing. Values are looked up by a linear scan. Misses
    /// return the defaults given to the constructor instead of throwing.
    /// </summary>
    class LookupBase<TKey, TValue>
    {
        #region Private Declarations

        protected readonly Dictionary<TKey, TValue> map;
        protected readonly TKey defaultKey;
        protected readonly TValue defaultValue;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of <see cref="LookupBase{TKey,TValue}"/>.
        /// </summary>
        /// <param name="dict">Dictionary</param>
        /// <param name="nullKey">Default key value for None</param>
        /// <param name="defaultValue">Default value for None</param>
        public LookupBase(Dictionary<TKey, TValue> dict, TKey nullKey, TValue defaultValue)
        {
            // The dictionary is stored as passed, not copied, so later changes by the caller show
            // up in lookups.
            this.map = dict;
            this.defaultValue = defaultValue;
            this.defaultKey = nullKey;
        }
        #endregion

        /// <summary>
        /// Returns an array of inner dictionary keys.
        /// </summary>
        public TKey[] Keys { get { return this.map.Keys.ToArray(); } }

        /// <summary>
        /// Returns an array of inner dictionary values.
        /// </summary>
        public TValue[] Values { get { return this.map.Values.ToArray(); } }

        /// <summary>
        /// Gets the value of the dictionary at the specified Key.
        /// </summary>
        /// <param name="_type">Key to retrieve value at.</param>
        public TValue this[TKey _type]
        {
            get
            {
                return FindValue(_type);
            }
        }
        /// <summary>
        /// Gets the value of the dictionary at the specified Key.
        /// </summary>
        /// <param name="key">Key to retrieve value at.</param>
        public virtual TValue FindValue(TKey key)
        {
            // A missing key returns defaultValue. Callers cannot tell a miss from a key that is
            // really mapped to the default.
            if (this.map.ContainsKey(key) == false)
                return this.defaultValue;

            return this.map[key];
        }
        /// <summary>
        /// Gets the key of the dictionary at the specified Value.
        /// </summary>
        /// <param name="_t">Value to retrieve key at.</param>
        public TKey this[TValue _t]
        {
            get
            {
                return FindKey(_t);
            }
        }
        /// <summary>
        /// Gets the key of the dictionary at the specified Value.
        /// </summary>
        /// <param name="val">Value to retrieve key at.</param>
        public virtual TKey FindKey(TValue val)
        {
            // The scan takes time proportional to the map size. When several keys share a value,
            // the first one in enumeration order wins.
            foreach (var item in this.map)
            {
                if (item.Value.Equals(val))
                    return item.Key;
            }
            // No match returns defaultKey, which this class never checks against the map.
            return this.defaultKey;
        }
    }
}

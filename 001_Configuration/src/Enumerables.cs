using System;
using System.Collections.Generic;

namespace Configuration
{
    static class Enumerables
    {
        /// <summary>
        /// The delegate runs once per item, in enumeration order. If it throws, the remaining items
        /// are not visited.
        /// </summary>
        public static void ForEachItem<T>(this IEnumerable<T> pa, Action<T> act)
        {
            foreach (var item in pa)
            {
                act(item);
            }
        }
        /// <summary>
        /// Check to see if an array is empty.
        /// </summary>
        /// <param name="array"></param>
        /// <returns>
        /// Boolean value if the array is empty or not.
        /// </returns>
        public static bool IsNullOrEmpty(this Array array)
        {
            // A null array counts as empty, so this extension can be called on a null reference
            // without throwing.
            return array == null || array.Length == 0;
        }
    }
}

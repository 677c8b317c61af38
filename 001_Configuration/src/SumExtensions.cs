/*
 * Adds a sequence of SortKey values with SortKey's own addition, starting from zero cast through
 * byte, so an empty sequence yields that zero value.
 */
using System.Collections.Generic;

namespace Configuration

{

    internal static class SumExtensions

    {

        /// <summary>

        /// Sums the specified collection.

        /// </summary>

        public static SortKey Sum(this IEnumerable<SortKey> collection)

        {

            SortKey sum = (SortKey)(byte)0;



            foreach (SortKey item in collection)

                sum += item;



            return sum;

        }

    }

}

/*
 * Produces short identifiers from the first eight characters of a new GUID's default string form,
 * which are hexadecimal digits.
 */
using System;

namespace Configuration
{
    sealed class IdGenerator
    {
        internal static class Ids
        {
            public static string NewShortId()
            {
                return System.Guid.NewGuid().ToString().Substring(0, 8);
            }

            public static bool IsValidId(string id)
            {
                return fn.on(id, 8);
            }
        }

    }
}

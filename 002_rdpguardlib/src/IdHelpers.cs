/*
 * Makes eight-character ids from the leading hex digits of a new GUID's text, and checks their
 * length through HexValidation.
 */
using System;

sealed class IdHelpers
{
    public static class Ids
    {
        public static string GenerateShortId()
        {
            return Guid.NewGuid().ToString().Substring(0, 8);
        }

        public static bool HasExpectedLength(string id)
        {
            return HexValidation.IsValidOfLength(id, 8);
        }
    }
}

/*
 * Makes eight-character ids from a new GUID and checks that a string fits that length.
 */
using System;

internal sealed class Utilities
{
	internal static class ShortIds
	{
		public static string GenerateShortId()
		{
			// The first eight characters of a default-format GUID are hex digits.
			return Guid.NewGuid().ToString().Substring(0, 8);
		}

		public static bool IsWithinLength(string value)
		{
			return !string.IsNullOrEmpty(value) && value.Length <= 8;
		}
	}
}

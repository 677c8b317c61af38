/*
 * Formats byte arrays as lowercase text via BitConverter and checks strings against a compiled
 * pattern, optionally with an exact length.
 */
using System;
using System.Text.RegularExpressions;

static class HexValidation
{
    public static string ToHexString(byte[] bytes)
    {
        return BitConverter.ToString(bytes).Replace(StringTable.bj(52246), string.Empty).ToLowerInvariant();
    }

    private static readonly Regex hexPattern = new Regex(StringTable.bj(52337), RegexOptions.Compiled);

    public static bool IsValid(string value)
    {
        // Null or empty input returns false before the regex runs, so IsMatch never receives null.
        return !string.IsNullOrEmpty(value) && hexPattern.IsMatch(value);
    }

    public static bool IsValidOfLength(string value, int length)
    {
        return HexValidation.IsValid(value) && value.Length == length;
    }
}

using System;
using System.Linq;

namespace Configuration
{
    static class StringExtensions
    {
        public static bool ContainsAnyOf(this string x, string[] w)
        {
            // Returns false for an empty w. Returns true if w contains an empty string, because
            // every string contains "".
            return w.Any(y => x.Contains(y));
        }
        
        /// <summary>
        /// Splits a comma-separated property. 
        /// Each value is then subsequently trimmed.
        /// </summary>
        public static string[] SplitComma(this string _property)
        {
            return _property.SplitByChar(',');
        }
        /// <summary>
        /// Splits a comma-separated property. 
        /// Each value is then subsequently trimmed.
        /// </summary>
        public static string[] SplitCommaTrimmed(this string _property)
        {
            // Spaces also act as separators, so "a b, c" gives ["a", "b", "c"] and an entry cannot
            // contain a space.
            return _property.SplitAndTrim(new char[] { ',', ' ' }, true);
        }
        /// <summary>
        /// Splits a dot-separated property. 
        /// Each value is then subsequently trimmed.
        /// </summary>
        public static string[] SplitDot(this string _property)
        {
            return _property.SplitByChar('.');
        }

        /// <summary>
        /// Splits a string by the given characters.
        /// </summary>
        /// <param name="c">Characters to split by.</param>
        /// <param name="ct">Whether each value is trimmed.</param>
        public static string[] SplitAndTrim(this string _property, char[] c, bool ct = true)
        {
            // Empty entries are removed before trimming. With ct true, "a, ,b" on ',' gives ["a",
            // "", "b"]: the " " entry survives the removal and then trims to an empty string.
            return _property.Split(c, StringSplitOptions.RemoveEmptyEntries).Select(p => ct ? p.Trim() : p).ToArray();
        }
        /// <summary>
        /// Splits a string that has been split by a character.
        /// </summary>
        /// <param name="_character">Character to split by.</param>
        public static string[] SplitByChar(this string _property, char _character)
        {
            return _property.SplitAndTrim(new char[] { _character });
        }

        /// <summary>
        /// Strips characters other than letters, digits, spaces and a few punctuation characters.
        /// </summary>
        /// <param name="value">String to strip.</param>
        public static string KeepWordChars(this string value)
        {
            // Characters are kept in their original order. Anything outside IsWordChar is dropped,
            // not replaced.
            return new string(value.Where(c => IsWordChar(c)).ToArray());
        }
        
        static bool IsWordChar(char c)
        {
            // The allowed set is letters and digits (any script, per char.IsLetterOrDigit) plus
            // the listed space and punctuation characters.
            if (!char.IsLetterOrDigit(c)
                && ' ' != c
                && '.' != c
                && ',' != c
                && '@' != c
                && '$' != c
                && '*' != c
                && ':' != c
                && '=' != c
                && '-' != c
                && '>' != c
                && '(' != c
                && '<' != c
                && '/' != c
                && ')' != c)
            {
                return false;
            }
            return true;
        }
    }
}

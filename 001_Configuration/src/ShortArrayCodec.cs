using System;
using System.Globalization;
using System.Linq;

namespace Configuration
{
    /// <summary>
    /// Port lists as text: numbers separated by commas (spaces and semicolons are accepted too).
    /// </summary>
    internal static class ShortArrayCodec
    {
        public static string Format(ushort[] values) => values == null ? string.Empty : string.Join(", ", values.Select(v => v.ToString(CultureInfo.InvariantCulture)));

        /// <summary>
        /// Empty text gives the defaults (an empty list when there are none); text that is not a
        /// list of numbers 0..65535 gives an empty list.
        /// </summary>
        public static ushort[] Parse(string text, ushort[] defaults)
        {
            string[] parts = (text ?? string.Empty).Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return defaults ?? new ushort[0];
            var values = new ushort[parts.Length];
            for (int i = 0; i < parts.Length; i++)
                if (!ushort.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out values[i]))
                    return new ushort[0];
            return values;
        }
    }
}

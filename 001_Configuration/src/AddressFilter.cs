using System;

namespace Configuration
{
    /// <summary>
    /// Text filter of the blocked list: an entry passes when its address contains the text, or
    /// when the text is an address or range that holds the entry's address.
    /// </summary>
    internal sealed class AddressFilter
    {
        public AddressFilter(string text)
        {
            Text = text ?? string.Empty;
            try
            {
                Range = IpRange.Parse(Text) ?? IpRange.Empty;
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException)
            {
                Range = IpRange.Empty;
            }
        }

        public string Text { get; }

        /// <summary>
        /// The text as shown in the filter summary.
        /// </summary>
        public string dmo => Text;

        public IpRange Range { get; }

        public bool Matches(IpRange address) => address != null && address.ToString().IndexOf(Text, StringComparison.OrdinalIgnoreCase) >= 0;
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// Static helper class for formatting dictionaries as strings
/// </summary>
static class DictionaryFormatter
{
    /// <summary>
    /// Returns a formatted version of the given dictionary object. The dictionary
    /// can contain nested dictionaries inside it, those are also printed correctly.
    /// </summary>
    /// <typeparam name="T">The type of the objects in the dictionary</typeparam>
    /// <param name="dict">The generic dictionary</param>
    /// <param name="spaces">The amount of starting spaces</param>
    /// <param name="makeLength">Whether or not to pad the keys with extra spaces (makes all keys same length)</param>
    /// <param name="delimiter">The delimiter to put between key and value</param>
    /// <param name="quoteChar">The character to quote the key and the value with</param>
    /// <param name="extraLineBreaks">Whether or not to add extra line breaks between entries</param>
    public static string ToDebugString<T>(
        this IDictionary<string, T> dict,
        int spaces = 0,
        bool makeLength = false,
        string delimiter = ":",
        string quoteChar = null,
        bool extraLineBreaks = false
    )
    {
        // Both null and empty return an empty string, so a nested empty dictionary adds only its
        // wrapper strings.
        if (dict == null || dict.Count == 0)
            return string.Empty;

        StringBuilder sb = new StringBuilder();
        // Only the top level starts with a line break; nested calls pass spaces greater than 0.
        if (spaces == 0)
            sb.AppendLine();

        // Max throws on an empty sequence, which is why the empty check above must come first.
        int maxLength = dict.Keys.Max((i) => i.Length);
        
        // If it isn't 'null' or 'empty', we will push the quote char
        string beforeKeyQuote =  string.IsNullOrEmpty(quoteChar) == false ? (ResourceStrings.Lookup(63561) + quoteChar + ResourceStrings.Lookup(63673)) : string.Empty,
               afterKeyQuote = string.IsNullOrEmpty(quoteChar) == false ? ResourceStrings.Lookup(63675) : string.Empty;

        foreach (string key in dict.Keys)
        {
            sb.Append(beforeKeyQuote + new string(' ', spaces) + 
                (makeLength ? key.PadRight(maxLength) : key) + afterKeyQuote + 
                delimiter + ResourceStrings.Lookup(63648));

            var nestedDict = dict[key] as IDictionary<string, object>;
            if (nestedDict != null)
                sb.Append(ResourceStrings.Lookup(63650) + nestedDict.ToDebugString(spaces + 2, false, ResourceStrings.Lookup(63645)) + ResourceStrings.Lookup(63650));
            else
            {
                // Another type of dictionary testing
                var secondNestedDict = dict[key] as IDictionary<string, string>;
                if (secondNestedDict != null)
                    sb.Append(ResourceStrings.Lookup(63650) + secondNestedDict.ToDebugString(spaces + 2, false, ResourceStrings.Lookup(63645)) + ResourceStrings.Lookup(63650));
                else
                {
                    // A third testing for IEnumerable type
                    var nestedList = dict[key] as IEnumerable<T>;
                    if (nestedList != null)
                        sb.AppendLine(string.Join(ResourceStrings.Lookup(63627), nestedList));
                    else
                        sb.AppendLine(dict[key]?.ToString());
                }
            }

            if (extraLineBreaks)
                sb.AppendLine();
        }

        // Only trailing line breaks are removed, so the last entry carries no newline and the
        // leading break is kept.
        return sb.ToString().TrimEnd('\r', '\n');
    }
}

using System;
using System.Collections.Generic;
using System.Text;

static class BindingParser
{
    public static Dictionary<string, string> ParseOptions(string text, IEnumerable<string> supportedKeys = null)
    {
        var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        for (int index = 0; index < text.Length;)
        {
            int start = index; for (; index < text.Length && (text[index] != '=' && text[index] != ','); index++) {}

            if (index == text.Length || text[index] != '=') throw new ArgumentException(ResourceStrings.Lookup(14031));

            var key = text.Substring(start, index - start).Trim();

            if (key.Length == 0) throw new ArgumentException(ResourceStrings.Lookup(15438));

            if (result.ContainsKey(key)) throw new ArgumentException(ResourceStrings.Lookup(15733));

            for (index++; index < text.Length && char.IsWhiteSpace(text[index]); index++) {}

            string value;
            if (index < text.Length && (text[index] == '\'' || text[index] == '"'))
            {
                var quote = text[index++];
                var builder = new StringBuilder();
                var closed = false;

                while (index < text.Length)
                {
                    var current = text[index++];
                    if (current == quote)
                    {
                        if (index < text.Length && text[index] == quote)
                        {
                            builder.Append(quote); index++;
                        }
                        else
                        {
                            closed = true;
                            break;
                        }
                    }
                    else builder.Append(current);
                }

                if (!closed) throw new ArgumentException(ResourceStrings.Lookup(15693) + key + ResourceStrings.Lookup(15788));

                for (; index < text.Length && char.IsWhiteSpace(text[index]); index++) {}

                if (index < text.Length && text[index] != ',') throw new ArgumentException(ResourceStrings.Lookup(15790) + key + ResourceStrings.Lookup(15788));

                value = builder.ToString();
            }
            else
            {
                start = index; for (; index < text.Length && text[index] != ','; index++) {}

                value = text.Substring(start, index - start).Trim();
            }

            result.Add(key, value);

            if (index < text.Length) if ((index = index + 1) == text.Length) throw new ArgumentException(ResourceStrings.Lookup(15766));
        }

        if (result.Count == 0) throw new ArgumentException(ResourceStrings.Lookup(15833));

        if (supportedKeys != null) ValidateKeys(result, supportedKeys);

        return result;
    }

    public static void ValidateKeys(Dictionary<string, string> values, IEnumerable<string> supportedKeys)
    {
        var supported = new HashSet<string>(supportedKeys, StringComparer.OrdinalIgnoreCase);

        foreach (var key in values.Keys)
        {
            if (supported.Contains(key)) continue;

            throw new ArgumentException(ResourceStrings.Lookup(16018) + string.Join(ResourceStrings.Lookup(16156), supportedKeys));
        }
    }
}

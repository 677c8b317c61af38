/*
 * Escapes single values for CSV output and parses CSV text into rows of string fields, including
 * quoted fields with doubled quotes inside them. The parser makes one pass over the characters as
 * a small state machine and throws FormatException on malformed quoting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

internal static class CsvText
{
    public static string EscapeCsvField(object value)
    {
        string text = value?.ToString() ?? string.Empty;

        // Only text holding a comma, quote or line break is wrapped; other text passes through
        // unchanged, and null becomes an empty field.
        if (text.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) >= 0)
        {
            return ResourceStrings.Lookup(12416) + text.Replace(ResourceStrings.Lookup(12416), ResourceStrings.Lookup(12822)) + ResourceStrings.Lookup(12416);
        }

        return text;
    }

    public static string[][] ParseCsvRows(string content)
    {
        List<string[]> rows = new List<string[]>();
        List<string> fields = new List<string>();
        StringBuilder field = new StringBuilder();
        bool quoted = false;
        // Set once a quoted field's closing quote is read; until the next comma or line break, any
        // other character is an error.
        bool closed = false;

        for (int index = 0; index < content.Length; index++)
        {
            char character = content[index];

            if (quoted)
            {
                if ('"' != character)
                {
                    field.Append(character);
                }
                else if (index + 1 < content.Length && '"' == content[index + 1])
                {
                    // Inside quotes, a doubled quote yields one literal quote and the second one
                    // is skipped.
                    field.Append('"');

                    index++;
                }
                else
                {
                    quoted = false;
                    closed = true;
                }

                continue;
            }

            if (',' == character || '\r' == character || '\n' == character)
            {
                fields.Add(field.ToString());

                field.Clear();

                closed = false;

                if (',' == character)
                {
                    continue;
                }

                // A blank line yields one empty field and is dropped, so it produces no row; a
                // CRLF pair is consumed below as a single break.
                if (fields.Count > 1 || fields[0].Length > 0)
                {
                    rows.Add(fields.ToArray());
                }

                fields.Clear();

                if ('\r' == character && index + 1 < content.Length && '\n' == content[index + 1])
                {
                    index++;
                }

                continue;
            }

            if (closed)
            {
                throw new FormatException(ResourceStrings.Lookup(1716));
            }

            if ('"' == character)
            {
                // A quote may only open a field; a quote after other characters in an unquoted
                // field is an error.
                if (field.Length > 0)
                {
                    throw new FormatException(ResourceStrings.Lookup(1669));
                }

                quoted = true;

                continue;
            }

            field.Append(character);
        }

        if (quoted)
        {
            throw new FormatException(ResourceStrings.Lookup(1766));
        }

        // Content without a trailing line break still emits its last row, and closed keeps a final
        // empty quoted field such as "" as a row of one empty string.
        if (fields.Any() || field.Length > 0 || closed)
        {
            fields.Add(field.ToString());

            rows.Add(fields.ToArray());
        }

        return rows.ToArray();
    }
}

/*
 * Builds RecordReader items from log lines, using a column layout learned from a header line. The
 * base class returns only the new lines of changed files. On a file's first non-empty read it
 * calls IsIncluded, which finds the header, picks the separator and maps header tokens to
 * Category3 columns. The separator and columns fields are shared by all files, so the last header
 * parsed applies to every record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

internal sealed class ConfigReader : FileLineCache
{
    #region Private Variables
    private char separator = ' ';
    private IndexTable columns = new IndexTable();
    #endregion

    #region Plugin Constructor
    public ConfigReader(string path) : base(path)
    {
    }
    #endregion

    #region Private Class Methods
    public RecordReader[] LoadItems()
    {
        string[] lines = this.GetLines();
        // Empty lines and lines starting with the StringTable prefix are skipped. GetLines has
        // already run IsIncluded in full, so columns is set before any record is created.
        return lines.Where(delegate (string line)
        {
            return (!string.IsNullOrEmpty(line) && !line.StartsWith(StringTable.bj(7532)));
        }).Select<string, RecordReader>(new Func<string, RecordReader>(this.CreateRecord)).ToArray();
    }

    protected override bool IsIncluded(TailReader reader)
    {
        var header = default(string);
        if (!this.TryFindHeader(reader, out header))
        {
            return false;
        }

        // Drops as many leading characters as the StringTable entry is long, then trims, leaving
        // the column names.
        header = header.Substring(StringTable.bj(7486).Length).Trim();
        this.separator = DetectSeparator(header);
        this.columns = new IndexTable();
        var tokens = header.Split(new char[]
            {
                this.separator
            });
        for (int index = 0; index < tokens.Length; index++)
        {
            // Tokens match a group's aliases ignoring case. If two tokens name one category, the
            // later index overwrites the earlier one.
            var matches = GroupTable.KnownGroups.Where(group => group.Value.Any(name => string.Equals(name, tokens[index], StringComparison.InvariantCultureIgnoreCase)));
            if (matches.Any<KeyValuePair<Category3, string[]>>())
            {
                this.columns.Set(matches.First<KeyValuePair<Category3, string[]>>().Key, index);
            }
        }
        return true;
    }

    private bool TryFindHeader(TailReader reader, out string header)
    {
        header = null;
        // Up to five tries with a half-second pause, about 2.5 seconds in all, for a header not
        // yet written. The last matching line in the file is used.
        for (var attempt = 0; attempt < 5; attempt++)
        {
            header = reader.ReadAllLines().Reverse<string>().Where(line => line.StartsWith(StringTable.bj(1513), StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault<string>();
            if (!string.IsNullOrEmpty(header))
            {
                return true;
            }
            Thread.Sleep(500);
        }
        return false;
    }

    private static char DetectSeparator(string header)
    {
        // Space wins over comma: "a,b c" gives ' ' and "a,b" gives ','. A single trimmed name
        // matches neither, so '\0' is returned after logging.
        if (header.Split(new char[]
            {
                ' '
            }).Length > 1)
        {
            return ' ';
        }
        if (header.Split(new char[]
            {
                ','
            }).Length > 1)
        {
            return ',';
        }
        Logger.j(StringTable.bj(6263) + header);
        return '\0';
    }

    private RecordReader CreateRecord(string line)
    {
        return new RecordReader(line, this.columns, this.separator);
    }
    #endregion
}

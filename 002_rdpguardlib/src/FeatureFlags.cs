/*
 * Holds seven display switches, all on by default, plus a shared table of label texts, and renders
 * the switches as one block of text. ToSummary formats each flag with its own string-table
 * template and joins the results in declaration order, adding no separator beyond what those
 * templates contain.
 */
using System.Collections.Generic;
using System.Text;

internal sealed partial class FeatureFlags
{
    public bool ShowHeader = true;
    public bool ShowAuthor = true;
    public bool ShowDates = true;
    public bool ShowSizes = true;
    public bool ShowCounts = true;
    public bool ShowNotes = true;
    public bool ShowLinks = true;

    /// <summary>
    /// Built with indexer syntax, so a repeated key would overwrite the earlier entry instead of
    /// throwing.
    /// </summary>
    public static Dictionary<string, string> DisplayLabels = new Dictionary<string, string>
    {
        [StringTable.Get(15934)] = StringTable.Get(15947),
        [StringTable.Get(15977)] = StringTable.Get(16025),
        [StringTable.Get(16062)] = StringTable.Get(16044),
        [StringTable.Get(16119)] = StringTable.Get(16102),
        [StringTable.Get(16147)] = StringTable.Get(16128),
        [StringTable.Get(16184)] = StringTable.Get(16168),
        [StringTable.Get(16200)] = StringTable.Get(16255)
    };

    public string ToSummary()
    {
        var builder = new StringBuilder();
        builder.Append(string.Format(StringTable.Get(12530), ShowHeader));
        builder.Append(string.Format(StringTable.Get(12670), ShowAuthor));
        builder.Append(string.Format(StringTable.Get(12702), ShowDates));
        builder.Append(string.Format(StringTable.Get(12710), ShowSizes));
        builder.Append(string.Format(StringTable.Get(12760), ShowCounts));
        builder.Append(string.Format(StringTable.Get(12784), ShowNotes));
        builder.Append(string.Format(StringTable.Get(15900), ShowLinks));
        return builder.ToString();
    }
}

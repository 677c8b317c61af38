/*
 * Exception whose message is one format string filled with either a category's joined column names
 * or a given text.
 */
using System;

internal sealed class ReportException : Exception
{
    private static readonly string MessageFormat = StringTable.bj(7666);

    public ReportException(Category3 category) : base(string.Format(ReportException.MessageFormat, GroupTable.Describe(category)))
    {
    }

    public ReportException(string message) : base(string.Format(ReportException.MessageFormat, message))
    {
    }
}

using System;
using System.Linq;

/// <summary>
/// Prints the values of a batch of records.
/// </summary>
internal sealed class RecordBatchPrinter : BatchProcessorBase<Record>
{
    /// <inheritdoc />
    protected override void ProcessRecords(Record[] records, string[] args)
    {
        new PrintTask
        {
            // ToDictionary throws if two records share a name, so record names must be unique.
            Handler = (s, e) => Console.WriteLine(Formatter.Serialize<object>(
                records.ToDictionary<Record, string, object>(record => ((INamed)record).Name, record => record.GetValue(e.Item)),
                0, true, Resources.GetString(25851), null, false)),
        }.Run();
    }
}

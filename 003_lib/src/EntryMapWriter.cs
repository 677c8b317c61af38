using System.Collections.Generic;

/// <summary>
/// Writes the given values into the matching records.
/// </summary>
internal sealed class EntryMapWriter : MapProcessorBase<Record>
{
    /// <inheritdoc />
    protected override void ProcessEntries(Record[] records, Dictionary<string, string> values)
    {
        new ReportEventSubscriber
        {
            // Records whose names are absent from the values are left unchanged; every item is
            // still committed.
            Handler = (s, e) =>
            {
                foreach (Record record in records)
                {
                    if (values.ContainsKey(((INamed)record).Name))
                        record.SetValue(e.Item, values[((INamed)record).Name]);
                }

                // Commits once per item, after all matching records have been written.
                EventHub.Commit(e.Item);
            },
        }.Run();
    }
}

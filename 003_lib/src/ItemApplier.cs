using System.Collections.Generic;

internal sealed class ItemApplier : ItemHandler<Record>
{
    protected override void Apply(Record[] items, Dictionary<string, string> values)
    {
        Bootstrapper.a();

        for (int i = 0; i < items.Length; i++)
        {
            Record item = items[i];
            // Items whose name has no entry in values are skipped, so an empty dictionary changes
            // nothing.
            if (!values.ContainsKey(((INamedItem)item).b)) continue;

            item.l(global::b.n, values[((INamedItem)item).b]);
        }

        // Saving and refreshing run once after all items are set.
        global::b.n.e();
        Hub.ae();

        Finish();
    }

    protected void Finish() { }
}

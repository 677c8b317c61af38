/*
 * Copies values from a name-keyed string map onto the items whose names match, then makes
 * follow-up calls once every item is handled.
 */
using System.Collections.Generic;

internal sealed class
ItemValueBinder
    : MapProcessorBase<Item> {
    protected override void
    Bind
        (Item[] azg, Dictionary<string, string> azh)
    {
        Bootstrapper.a();
        // Items whose name is absent from the map keep their current value, and map entries that
        // match no item are ignored.
        foreach (Item item in azg) {
            if (
                azh.ContainsKey(
                    ((INamed)item).b
                )
            ) {
                item.l(
                    global::b.l,
                    azh[
                        ((INamed)item).b
                    ]
                );
            }
        }
        global::b.l.e();
        EventHub.ae();
        this.Finish();
    }
    protected void
    Finish()
    {
    }
}

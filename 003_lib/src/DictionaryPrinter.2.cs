/*
 * Prints a batch of items to the console as a formatted dictionary that maps each item's name to
 * its value.
 */
using System;
using System.Linq;

internal sealed class
DictionaryPrinter
    : BatchProcessorBase<Item> {
    protected override void
    Print
        (Item[] aze, string[] azf)
    {
        // ToDictionary throws if two items share a name or a name is null, so names in a batch
        // must be unique and non-null.
        Console.WriteLine(
            Formatter.p<object>(
                aze.ToDictionary(
                    (Item lc) =>
                    ((INamed)lc).b,
                    (Item ld) =>
                    (object)ld.k(global::b.l)
                ),
                0, true,
                Resources.a(25834),
                null,
                false
            )
        );
    }
}

using System;
using System.Linq;

internal sealed class DictionaryReport : ItemPrinterBase<Record>
{
    /// <summary>
    /// Fixed level of 2 for this report.
    /// </summary>
    public override UInt16 Level
    {
        get
        {
            return 2;
        }
    }
    protected override void Report(Record[] items, System.String[] fields)
    {
        // Keys come from item names, so two items sharing a name make ToDictionary throw.
        Console.WriteLine(Formatter2.t<object>(items.ToDictionary(x => ((INamedItem)x).b, x => (Object)x.k(global::b.n)), 0, true, Strings.a(28709), null, false));
    }
}

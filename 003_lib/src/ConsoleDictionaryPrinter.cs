using System;
using System.Linq;

internal sealed class ConsoleDictionaryPrinter : LookupBase<Item>
{
	public override ushort Priority
	{
		get
		{
			return 2;
		}
	}
	protected override void PrintLookup(Item[] records, string[] keys)
	{
		// ToDictionary throws on duplicate keys, so every item key must be unique.
		Console.WriteLine(Dumper.a<object>(records.ToDictionary<Item, string, object>(item => ((KeyedRecord)item).b, item => item.k(global::b.n)), 0, true, Localizer.a(25093), null, false));
	}
}

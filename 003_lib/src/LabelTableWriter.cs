using System;
using System.Linq;

internal sealed class LabelTableWriter : LookupBase<Record>
{
	public override ushort Priority
	{
		get
		{
			return 2;
		}
	}
	protected override void PrintLookup(Record[] records, string[] keys)
	{
		new Subscriber
		{
			// Printing waits for the notification callback, and values are read from its argument.
			// ToDictionary throws if two records share a key.
			aan = (sender, args) => Console.WriteLine(Dumper.a<object>(records.ToDictionary<Record, string, object>(record => ((KeyedRecord)record).b, record => record.k(args.a)), 0, true, Localizer.a(25157), null, false))
		}.b();
	}
}

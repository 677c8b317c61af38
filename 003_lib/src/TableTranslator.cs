using System.Collections.Generic;

internal sealed class TableTranslator : LookupBaseDictionary<Record>
{
	protected override void FillTable(Record[] records, Dictionary<string, string> values)
	{
		new DictionarySubscriber
		{
			aan = (sender, args) =>
			{
				foreach (Record record in records)
				{
					// Records whose key is absent from values stay unchanged, and unknown keys in
					// values are ignored.
					if (values.ContainsKey(((KeyedRecord)record).b))
					{
						record.l(args.a, values[((KeyedRecord)record).b]);
					}
				}
				// This runs once after the loop, even when no key matched.
				Finisher.m(args.a);
			}
		}.b();
	}
}

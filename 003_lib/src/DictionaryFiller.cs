using System.Collections.Generic;

internal sealed class DictionaryFiller : LookupBaseDictionary<Item>
{
	protected override void FillTable(Item[] records, Dictionary<string, string> values)
	{
		// This runs before any item is written.
		Initializer.a();
		foreach (Item item in records)
		{
			if (values.ContainsKey(((KeyedRecord)item).b))
			{
				item.l(global::b.n, values[((KeyedRecord)item).b]);
			}
		}
		// This saves only after all matching items are set, then finishes.
		global::b.n.e();
		Finisher.ae();
		this.Finish();
	}
	protected void Finish()
	{
	}
}

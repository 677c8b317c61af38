using System.Collections.Generic;

internal sealed class BatchProcessor : HandlerBase<RecordItem>
{
	protected override void ApplyEntries(RecordItem[] settings, Dictionary<string, string> changedSettings)
	{
		ThreadUtil.a(10000);
		foreach (RecordItem setting in settings)
		{
			if (changedSettings.ContainsKey(((KeyedItem)setting).b))
			{
				setting.m(Hub.l, changedSettings[((KeyedItem)setting).b]);
			}
		}
		Hub.l.ao();
		Journal.ap();
		foreach (RecordItem setting in settings)
		{
			if (changedSettings.ContainsKey(((KeyedItem)setting).b))
			{
				setting.x();
			}
		}
		Flush();
	}

	protected void Flush()
	{
	}

	public BatchProcessor()
	{
	}
}

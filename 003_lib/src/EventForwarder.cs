using System;
using System.Collections.Generic;

internal sealed class EventForwarder : HandlerBase<PageRecord>
{
	protected override void MergeEntries(PageRecord[] settings, Dictionary<string, string> changedSettings)
	{
		ItemUpdater updater = new ItemUpdater();
		updater.Records = settings;
		updater.ChangedSettings = changedSettings;
		EventSubscriber subscriber = new EventSubscriber
		{
			akp = new EventHandler<ItemEventArgs>(updater.HandleEvent)
		};
		subscriber.ad();
	}

	public EventForwarder()
	{
	}

	private sealed class ItemUpdater
	{
		public PageRecord[] Records;

		public Dictionary<string, string> ChangedSettings;

		internal void HandleEvent(object sender, ItemEventArgs e)
		{
			foreach (PageRecord setting in Records)
			{
				if (ChangedSettings.ContainsKey(((KeyedItem)setting).b))
				{
					setting.m(e.a, ChangedSettings[((KeyedItem)setting).b]);
				}
			}
			Journal.t(e.a);
		}
	}
}

using System.Collections.Generic;

sealed class DictionaryFillRunner : BinderBase<Item>
{
	protected override void Run(Item[] azb, Dictionary<string, string> azc)
	{
		new DictionaryEventSubscriber
		{
			cau = delegate (object kz, ItemEventArgs la)
			{
				foreach (Item item in azb)
				{
					string key = ((KeyedItemSource)item).b;
					// Keys that no item has are ignored, and items with no supplied value stay
					// unchanged.
					if (azc.ContainsKey(key))
					{
						item.l(la.a, azc[key]);
					}
				}
				// Saving happens once, after every matching item has been updated.
				BindingFinalizer.m(la.a);
			}
		}.b();
	}
}

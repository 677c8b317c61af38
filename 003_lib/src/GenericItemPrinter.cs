using System;
using System.Linq;

sealed class GenericItemPrinter : ItemsRunnerBase<Item>
{
	public override ushort Priority
	{
		get
		{
			return 2;
		}
	}

	protected override void Run(Item[] ayz, string[] aza)
	{
		new ItemEventSubscriber
		{
			cau = delegate (object kv, ItemEventArgs kw)
			{
				// ToDictionary throws on a duplicate key b, so item keys must be unique; values
				// come from the event's a.
				Console.WriteLine(Formatter.p<object>(ayz.ToDictionary<Item, string, object>(item => ((KeyedItemSource)item).b, item => item.k(kw.a)), 0, true, Resources.a(28110), null, false));
			}
		}.b();
	}
}

using System;
using System.Linq;

sealed class GenericDictionaryPrinter : ItemsRunnerBase<BindableItem>
{
	public override ushort Priority
	{
		get
		{
			return 2;
		}
	}

	protected override void Run(BindableItem[] azd, string[] aze)
	{
		// Prints right away without an event, reading each item from BindingTarget; duplicate keys
		// b throw.
		Console.WriteLine(Formatter.p<object>(azd.ToDictionary<BindableItem, string, object>(item => ((KeyedItemSource)item).b, item => item.k(BindingTarget)), 0, true, Resources.a(28127), null, false));
	}
}

/*
 * Prints every sibling ServiceCommand's name and value as one formatted dictionary, read straight
 * from AppConfig.Instance with no event wait.
 */
using System;
using System.Linq;

internal sealed class ServiceListCommand : TargetedCommand<ServiceCommand>
{
	public override ushort ArgumentCount
	{
		get
		{
			return 2;
		}
	}

	protected override void ExecuteItems(ServiceCommand[] items, string[] arguments)
	{
		Console.WriteLine(DictionaryFormatter.ToDebugString<object>(Enumerable.ToDictionary<ServiceCommand, string, object>(items, (ServiceCommand c) => c.Name, (ServiceCommand c) => c.FormatItem(AppConfig.Instance)), 0, true, ResourceStrings.Lookup(15910), null, false));
	}
}

/*
 * Prints every sibling EventCommand's name and current value as one formatted dictionary, once an
 * EventSubscriber delivers the settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal class HandlerListCommand : TargetedCommand<EventCommand>
{
	public override ushort ArgumentCount
	{
		get
		{
			return 2;
		}
	}

	protected override void ExecuteItems(EventCommand[] items, string[] arguments)
	{
		new EventSubscriber
		{
			Succeeded = delegate(object sender, SettingsEventArgs e)
			{
				Console.WriteLine(DictionaryFormatter.ToDebugString<object>(this.BuildReport(items, e.Settings), 0, true, ResourceStrings.Lookup(15436), null, false));
			}
		}.RunAndWait();
	}

	protected virtual Dictionary<string, object> BuildReport(EventCommand[] items, AppSettings2 settings)
	{
		// ToDictionary throws if two siblings share a name. Each value comes from FormatValue on
		// the same delivered settings.
		return Enumerable.ToDictionary<EventCommand, string, object>(items, (EventCommand c) => c.Name, (EventCommand c) => c.FormatValue(settings));
	}
}

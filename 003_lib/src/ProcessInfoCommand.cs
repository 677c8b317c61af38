using System;
using System.Linq;

/// <summary>
/// Prints the secondary list, then one block of details for each rule group in data.Extras.
/// </summary>
internal sealed class ProcessInfoCommand : CommandBase4
{
	protected override CommandGroup2 CommandFactory
	{
		get
		{
			return new MonitorCommandGroup();
		}
	}
	public override void Execute(string[] args)
	{
		new MonitorEventSource
		{
			ShouldPrepare = false, 
			Succeeded = new EventHandler<DataBundle>(this.OnDataReceived)
		}.RunAndWait();
	}
	/// <summary>
	/// Extras must not be null, because the loop reads its Length directly.
	/// </summary>
	private void OnDataReceived(object sender, DataBundle data)
	{
		this.WriteTable(data.Items);
		IpRuleGroup[] groups = data.Extras;
		for (int index = 0; index < groups.Length; index++)
		{
			IpRuleGroup group = groups[index];
			string separator = ResourceStrings.Lookup(21121);
			IpRange[] addresses = group.Addresses;
			Func<IpRange, string> selector;
			if ((selector = ProcessInfoCommand.NameFormatter.ItemNameSelector) == null)
			{
				selector = (ProcessInfoCommand.NameFormatter.ItemNameSelector = new Func<IpRange, string>(ProcessInfoCommand.NameFormatter.Instance.FormatName));
			}
			// All ranges in a group are joined into one line, which is shown on two lines; the
			// first line shows it only when the group is enabled.
			string text = string.Join(separator, addresses.Select(selector));
			Console.WriteLine(ResourceStrings.Lookup(21234) + group.Name);
			Console.WriteLine(ResourceStrings.Lookup(21229) + (group.Enabled ? text : ResourceStrings.Lookup(21207)));
			Console.WriteLine(ResourceStrings.Lookup(21198) + text);
			Console.WriteLine(string.Format(ResourceStrings.Lookup(21258), group.ValidFrom));
			Console.WriteLine(string.Format(ResourceStrings.Lookup(21300), group.ValidTo));
			// An empty Note is replaced by a fixed text that depends on whether the group is
			// enabled.
			Console.WriteLine(ResourceStrings.Lookup(21336) + (group.Note ?? (group.Enabled ? ResourceStrings.Lookup(21438) : ResourceStrings.Lookup(21331))));
		}
	}
	[Serializable]
	private sealed class NameFormatter
	{
		public static Func<IpRange, string> ItemNameSelector;
		public static readonly ProcessInfoCommand.NameFormatter Instance = new ProcessInfoCommand.NameFormatter();
		public NameFormatter()
		{
		}
		internal string FormatName(IpRange range)
		{
			return range.ToRangeString();
		}
	}
}

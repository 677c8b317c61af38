using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class TimedEntryCommand : OptionBase
{
	protected override CommandGroup2 CommandFactory
	{
		get
		{
			return new ListCommand();
		}
	}
	protected override HelpOption[] Options
	{
		get
		{
			HelpOption[] baseOptions = base.Options;
			HelpOption[] options = new HelpOption[1 + baseOptions.Length];
			int index;
			for (index = 0; index < baseOptions.Length; index++)
			{
				options[index] = baseOptions[index];
			}
			options[index] = ListCommand.DefaultOption;
			return options;
		}
	}
	/// <summary>
	/// The new entries are appended after the existing ones, so nothing already in the list is
	/// removed or replaced.
	/// </summary>
	public override void Execute(string[] args)
	{
		ListCommand.RunWatched(new TimedEntryCommand.TimedEntryFilter
		{
			entries = this.BuildEntries(args, DateTime.UtcNow)
		}.Combine, base.IsEnabled);
	}
	/// <summary>
	/// args[2] must hold text; the entries built here are valid from now until the parsed end time,
	/// and a null end time leaves ValidTo null.
	/// </summary>
	protected AddressRule[] BuildEntries(string[] args, DateTime now)
	{
		if (string.IsNullOrWhiteSpace(args[2]))
		{
			throw new FormatException(ResourceStrings.Lookup(20215));
		}
		System.ValueTuple<string, bool, DateTime?> parsed = ListCommand.ParseOptions(args, this.ArgumentCount, now);
		List<string> list = new List<string>();
		// Rebuilds the argument list: the first ArgumentCount arguments, then the parsed value,
		// with empty text used when it is null.
		list.AddRange(args.Take(this.ArgumentCount));
		list.Add(parsed.Item1 ?? string.Empty);
		AddressRule[] result = this.ResolveItems(list.ToArray(), Array.Empty<AddressRule>());
		for (int index = 0; index < result.Length; index++)
		{
			result[index].ValidFrom = new DateTime?(now);
			result[index].ValidTo = parsed.Item3;
		}
		return result;
	}
	private sealed class TimedEntryFilter
	{
		public AddressRule[] entries;
		public TimedEntryFilter()
		{
		}
		internal AddressRule[] Combine(AddressRule[] existing)
		{
			return existing.Concat(this.entries).ToArray<AddressRule>();
		}
	}
}

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Writes an address list to a file: args[2] is the format, args[3] the path.
/// </summary>
internal abstract class ProjectedCommand : RecordExporter<AddressRule>
{
	protected virtual Dictionary<string, object> ToDictionary(AddressRule record) => record.ToDictionary();

	protected override Dictionary<string, object> CreateRecordMap(AddressRule record) => ToDictionary(record);
}

/// <summary>
/// Reads an address list from a file: args[2] is the format, args[3] the path.
/// </summary>
internal abstract class FilteredCommand : RecordImporter<AddressRule>
{
	protected override AddressRule CreateRecord(Dictionary<string, object> values) => AddressRule.FromDictionary(values);

	/// <summary>
	/// With AllowsEmptyInput the path may be left out, and the list is then emptied.
	/// </summary>
	protected virtual bool AllowsEmptyInput => false;

	public override bool HasEnoughArguments(string[] args)
	{
		return AllowsEmptyInput ? args.Length >= 2 : base.HasEnoughArguments(args);
	}

	public override void Execute(string[] args)
	{
		ExecuteSubscribe(args);
	}

	public virtual void ExecuteSubscribe(string[] args)
	{
		PrintHelp();
	}

	/// <summary>
	/// Reads the optional path form: flag tells whether a format and path were given.
	/// </summary>
	protected bool a(string[] args, out string path, out bool flag)
	{
		flag = args.Length > 3;
		path = null;
		if (!flag)
			return AllowsEmptyInput;
		FilterKind format;
		if (!TryParseArguments(args, out format, out path))
			return false;
		path = FormatRegistry.Instance[format] + "|" + path;
		return true;
	}

	protected AddressRule[] a(bool flag, string formatAndPath)
	{
		if (!flag)
			return Array.Empty<AddressRule>();
		int split = formatAndPath.IndexOf('|');
		return ReadFile(formatAndPath.Substring(split + 1), FormatRegistry.Instance[formatAndPath.Substring(0, split)]);
	}
}

/// <summary>
/// Empties an address list.
/// </summary>
internal abstract class SortedCommand : CommandWithHelp
{
	public override string Name => "clear";

	protected override string Description => "Removes every entry of the list.";

	protected virtual bool IsExclusive => false;

	protected AddressRule[] b(string[] args, AddressRule[] items)
	{
		return Array.Empty<AddressRule>();
	}
}

/// <summary>
/// Removes the entries of an address list whose end time has passed.
/// </summary>
internal abstract class SortedWatchCommand : CommandWithHelp
{
	public override string Name => "purge";

	protected override string Description => "Removes the entries whose end time has passed.";

	protected virtual bool IsExclusive => false;

	protected AddressRule[] b(string[] args, AddressRule[] items)
	{
		DateTime now = DateTime.UtcNow;
		return items.Where(item => !(item.ValidTo.HasValue && item.ValidTo.Value <= now)).ToArray();
	}
}

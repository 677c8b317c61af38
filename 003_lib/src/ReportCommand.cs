using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

internal sealed class ReportCommand : CommandWithHelp
{
	public override string Name => "list";
	public override ushort ArgumentCount => 2;

	protected override CommandGroup2 NextCommand => new ListCommand();

	protected override HelpOption[] Options => new[]
	{
		new HelpOption("--table", "Prints only the addresses in a fixed width table with for column")
		{
			Required = false,
			Note = ResourceStrings.Lookup(19840)
		}
	};

	protected override string Description => "";


	public override void Execute(string[] args)
	{
		// "--table" is dropped here so only the sort filter and "-h" remain to be checked.
		var filters = args.Skip(this.ArgumentCount).Where(arg => arg != "--table").ToArray();
		if (filters.Length == 1 && filters[0] == "-h")
		{
			PrintHelp();
			return;
		}

		// At most one sort field is accepted; none leaves the service order unchanged.
		if (filters.Length > 1) throw new FormatException("You can only use one filter");

		var selector = MatchesName(filters.SingleOrDefault());
		new EventSubscriber
		{
			Enabled = IsEnabled,
			Succeeded = (_, e) =>
			{
				Console.WriteLine(FormatTable(selector(e.Settings.CurrentProfile.Exceptions).ToArray()));
			}
		}.RunAndWait();
	}

	/// <summary>
	/// Builds a sorter from "--field" or "--field~"; a trailing "~" reverses the order. Unknown
	/// fields throw before any request is sent.
	/// </summary>
	protected static Func<AddressRule[], IEnumerable<AddressRule>> MatchesName(string filter)
	{
		if (filter == null) return records => records;

		if (!filter.StartsWith("--", StringComparison.OrdinalIgnoreCase))
			throw new FormatException("Invalid filter criteria");

		// Field names match case-insensitively because they are lowered before the comparison.
		var field = filter.Substring("--".Length).ToLowerInvariant();

		var reverse = field.EndsWith("~", StringComparison.Ordinal);
		if (reverse)
			field = field.Substring(0, field.Length - "~".Length);

		Func<AddressRule[], IOrderedEnumerable<AddressRule>> order;
		if (field == ResourceStrings.Lookup(20170))
			order = records => records.OrderBy(r => r.Address.FirstAddress).ThenBy(r => r.Address.LastAddress).ThenBy(r => r.Address.PrefixLength);
		else if (field == ResourceStrings.Lookup(20162))
			order = records => records.OrderBy(r => r.Description, StringComparer.CurrentCultureIgnoreCase);
		else if (field == ResourceStrings.Lookup(20282))
			order = records => records.OrderBy(r => r.ValidFrom);
		else if (field == ResourceStrings.Lookup(20274))
			order = records => records.OrderBy(r => r.ValidTo);
		else
			throw new FormatException("No such field in address record to filter by: " + field + ResourceStrings.Lookup(12493));

		if (!reverse)
			return records => order(records);

		// Reverse runs over the whole sorted sequence, so ties also come out in reverse.
		return records => order(records).Reverse();
	}

	protected static string FormatTable(AddressRule[] records)
	{
		if (records.Length == 0) return "<empty>";

		// The first column is as wide as the longest target, but never narrower than its header.
		var width = Math.Max("IP Address".Length, records.Max(d => d.DisplayTarget.Length));

		// Date columns are fixed at 20 characters, wide enough for the "u" format, e.g.
		// "2024-01-02 03:04:05Z" is exactly 20.
		var header = "IP Address".PadRight(width) + "  " + ResourceStrings.Lookup(2149).PadRight(20) + "  "
		             + ResourceStrings.Lookup(5541).PadRight(20) + ResourceStrings.Lookup(5531);

		var rows = records.Select(d =>
		{
			var from  = FormatDate(d.ValidFrom);
			var until = FormatDate(d.ValidTo);
			return d.DisplayTarget.PadRight(width) + "  " +
			       from.PadRight(20)               + "  " +
			       $"{until.PadRight(20)}  {d.Description}".TrimEnd();
		});

		return string.Join(Environment.NewLine, rows.Prepend(header));
	}

	/// <summary>
	/// A missing date prints as "-".
	/// </summary>
	private static string FormatDate(DateTime? date) => date?.ToString("u", CultureInfo.InvariantCulture) ?? "-";
}

using System;
using System.Linq;

internal sealed class RewriteCommand : CommandWithHelp
{
	public override bool RequiresArguments => true;

	public override string Name => "unblock";
	public override ushort ArgumentCount => 4;

	protected override CommandGroup2 NextCommand => new ListCommand();

	protected override string Description => "--ip <ip> --by <name>";

	protected override HelpOption[] Options => new HelpOption[]
	{
		new HelpOption("--ip", "IP address to set the current malware ID on")
		{
			Note = ResourceStrings.Lookup(20369)
		},

		new HelpOption("--by", "The name of the operator of the request that brought this change. "
		            + "May be someone's name, or a number of some operation in external system."),

		new HelpOption("--action", "See \"rdpguard-cli action --help\" for details")
		{
			Required = false,
			Note = ResourceStrings.Lookup(22889)
		},

		ListCommand.DefaultOption
	};

	public override void Execute(string[] args)
	{
		var options = ListCommand.ParseOptions(args, this.ArgumentCount, DateTime.UtcNow);

		ListCommand.RunWatched(records => ApplyFilter(args, records, options), this.IsEnabled);
	}

	protected static AddressRule[] ApplyFilter(string[] args, AddressRule[] records, (string, bool, DateTime?) options)
	{
		// Positions 2 and 3 are the values after --ip and --by, as ArgumentCount 4 fixes them.
		var source = new AddressRule(args[2], null);
		var target = new AddressRule(args[3], null);

		bool Matches(AddressRule d) => d.Address == source.Address;

		AddressRule MapValues(AddressRule d)
		{
			// Every rule with the source address is rewritten; all others pass through unchanged.
			if (!(d.Address == source.Address)) return d;
			var description = options.Item1 ?? d.Description;
			return new AddressRule(target.DisplayTarget, description)
			{
				ValidFrom = d.ValidFrom,
				ValidTo = options.Item2 ? options.Item3 : d.ValidTo
			};
		}

		// Both addresses are validated before anything is sent.
		if (!source.IsValid(false) || !target.IsValid(false))
			throw new FormatException("IP address or family are invalid");

		// Throws if no rule has the source address, so nothing is written back.
		if (!records.Any(Matches))
			throw new InvalidOperationException(ResourceStrings.Lookup(8330));

		return records.Select(MapValues).ToArray();
	}
}

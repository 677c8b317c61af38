using System;

internal sealed class SummaryCommand : FilteredCommand
{
	protected override CommandGroup2 NextCommand => new ListCommand();


	public override void PrintHelp()
	{
		base.PrintHelp();

		Console.WriteLine(
			$"Malware Id is an ID that identifies a group of IP addresses under one RDPGuard agent.{Environment.NewLine}"
			+$"RDPGuard identifies IP as malware when some IP keeps constantly failing login sequence.{Environment.NewLine}"
			+$"IP Math describes in its first two bits how to interpret the ID: if it is 192.168.0.0, it says how to break down into subnets.{Environment.NewLine}"
			+$"The \"All subnets 8,16,24\" value means that the ID concerns all values as if divided into subnets 8, 16 or 24 bits.{Environment.NewLine}"
			+$"The \"Exact\" value means that the ID refers exactly to the given IP. IP math is just Family12 in the protocol.");
	}

	public override void Execute(string[] args)
	{
		// Returns without contacting the service when the arguments do not parse.
		if (!TryParseArguments(args, out var code, out var address))
			return;

		var output = ReadFile(address, code);

		// The transform ignores the current list and replaces it with the computed output.
		ListCommand.RunWatched(records => output, this.IsEnabled);
	}
}

internal sealed class ListChangesCommand : FilteredCommand
{
	protected override CommandGroup2 NextCommand => new CommandGroup();


	public override void Execute(string[] args)
	{
		// Stops early when the arguments do not parse.
		if (!TryParseArguments(args, out var code, out var address))
			return;

		new ConnectionEventSource
		{
			// The result is built from the arguments alone; e.Items is not used.
			Succeeded = (_, e) => EventHub.SavePrimaryList(ReadFile(address, code))
		}.RunAndWait();
	}
}

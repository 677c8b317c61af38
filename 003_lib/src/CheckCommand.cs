internal sealed class CheckCommand : ProjectedCommand
{
	protected override CommandGroup2 NextCommand => new CommandGroup();


	public override void Execute(string[] args)
	{
		// Stops early when the arguments do not parse.
		if (!TryParseArguments(args, out var code, out var address))
			return;

		new ConnectionEventSource
		{
			// ShouldPrepare is false, so items are used as received.
			ShouldPrepare = false,
			Succeeded = (_, e) => WriteFile(address, code, e.Items)
		}.RunAndWait();
	}
}

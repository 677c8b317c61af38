internal sealed class PruneCommand : ProjectedCommand
{
	protected override CommandGroup2 NextCommand => new MonitorCommandGroup();


	public override void Execute(string[] args)
	{
		// Stops early when the arguments do not parse.
		if (!TryParseArguments(args, out var code, out var address))
			return;

		new MonitorEventSource
		{
			// ShouldPrepare is false, as in CheckCommand.
			ShouldPrepare = false,
			Succeeded = (_, e) => WriteFile(address, code, e.Items)
		}.RunAndWait();
	}
}

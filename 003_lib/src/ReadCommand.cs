internal sealed class ReadCommand : SortedCommand
{
	protected override CommandGroup2 NextCommand => new CommandGroup();


	public override void Execute(string[] args)
	{
		new ConnectionEventSource
		{
			// Hands the processed items to EventHub.z.
			Succeeded = (_, e) => EventHub.z(this.b(args, e.Items))
		}.RunAndWait();
	}
}

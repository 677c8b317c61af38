internal sealed class WriteCommand : SortedWatchCommand
{
	protected override CommandGroup2 NextCommand => new CommandGroup();


	public override void Execute(string[] args)
	{
		new ConnectionEventSource
		{
			// Same flow as ReadCommand; only the base class differs.
			Succeeded = (_, e) => EventHub.SavePrimaryList(this.b(args, e.Items))
		}.RunAndWait();
	}
}

internal sealed class ReadCommand : SortedCommand
{
	protected override CommandGroup2 NextCommand => new CommandGroup();


	public override void Execute(string[] args)
	{
		new ConnectionEventSource
		{
			// Hands the processed items to the primary list.
			Succeeded = (_, e) => EventHub.SavePrimaryList(this.b(args, e.Items))
		}.RunAndWait();
	}
}

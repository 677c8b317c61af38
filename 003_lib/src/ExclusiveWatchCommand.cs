internal sealed class ExclusiveWatchCommand : SortedWatchCommand
{
	/// <summary>
	/// IsExclusive marks this command as exclusive.
	/// </summary>
	protected override bool IsExclusive => true;

	protected override CommandGroup2 NextCommand => new MonitorCommandGroup();


	public override void Execute(string[] args)
	{
		new MonitorEventSource
		{
			// Results go to the secondary list.
			Succeeded = (_, e) => EventHub.SaveSecondaryList(this.b(args, e.Items))
		}.RunAndWait();
	}
}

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
			// Results are sent through EventHub.x rather than z.
			Succeeded = (_, e) => EventHub.x(this.b(args, e.Items))
		}.RunAndWait();
	}
}

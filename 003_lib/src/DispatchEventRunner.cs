sealed class DispatchEventRunner : DispatchRunnerBase
{
	protected override CommandGroup2 Options
	{
		get
		{
			return new CommandGroup();
		}
	}

	public override void Run(string[] ayp)
	{
		// Parsing must succeed before subscribing; on failure nothing runs or prints.
		if (!this.a(ayp, out var first, out var second))
		{
			return;
		}
		new EventSubscriber2
		{
			cau = delegate (object hl, ProcessEventArgs hm)
			{
				EventHub.SavePrimaryList(this.a(second, first));
			}
		}.b();
	}
}

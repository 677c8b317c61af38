sealed class CounterEventRunner : CounterRunnerBase
{
	protected override CommandGroup2 Options
	{
		get
		{
			return new CommandGroup();
		}
	}

	public override void Run(string[] ayn)
	{
		new EventSubscriber2
		{
			cau = delegate (object hh, ProcessEventArgs hi)
			{
				// Same pattern as the args runner: the result is handed to EventHub.SavePrimaryList only
				// once the event supplies cet.
				EventHub.SavePrimaryList(this.a(ayn, hi.cet));
			}
		}.b();
	}
}

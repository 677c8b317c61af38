sealed class ArgsEventRunner : ArgsRunnerBase
{
	protected override CommandGroup2 Options
	{
		get
		{
			return new CommandGroup();
		}
	}

	public override void Run(string[] aym)
	{
		new EventSubscriber2
		{
			cau = delegate (object hf, ProcessEventArgs hg)
			{
				// Output is produced inside the completion callback, so nothing prints until the
				// subscribed operation raises its event.
				EventHub.SavePrimaryList(this.a(aym, hg.cet));
			}
		}.b();
	}
}

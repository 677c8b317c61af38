sealed class ArgsEventRunner : ArgsRunnerBase
{
	protected override ItemProvider Options
	{
		get
		{
			return new DefaultOptions();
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
				BindingFinalizer.q(this.a(aym, hg.cet));
			}
		}.b();
	}
}

sealed class CounterEventRunner : CounterRunnerBase
{
	protected override ItemProvider Options
	{
		get
		{
			return new DefaultOptions();
		}
	}

	public override void Run(string[] ayn)
	{
		new EventSubscriber2
		{
			cau = delegate (object hh, ProcessEventArgs hi)
			{
				// Same pattern as the args runner: the result is handed to BindingFinalizer.q only
				// once the event supplies cet.
				BindingFinalizer.q(this.a(ayn, hi.cet));
			}
		}.b();
	}
}

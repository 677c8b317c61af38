sealed class DispatchEventRunner : DispatchRunnerBase
{
	protected override ItemProvider Options
	{
		get
		{
			return new DefaultOptions();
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
				BindingFinalizer.q(this.a(second, first));
			}
		}.b();
	}
}

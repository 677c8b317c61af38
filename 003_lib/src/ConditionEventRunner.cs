sealed class ConditionEventRunner : ConditionRunnerBase
{
	protected override ItemProvider Options
	{
		get
		{
			return new DefaultOptions();
		}
	}

	public override void Run(string[] ayo)
	{
		// If parsing fails the method returns before subscribing, so no operation starts.
		if (!this.a(ayo, out var first, out var second))
		{
			return;
		}
		new EventSubscriber2
		{
			cat = false,
			cau = delegate (object hj, ProcessEventArgs hk)
			{
				// Its result is not passed to BindingFinalizer.q, unlike the other runners; cat is
				// cleared first.
				this.a(second, first, hk.cet);
			}
		}.b();
	}
}

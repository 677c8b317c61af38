sealed class ConditionEventRunner : ConditionRunnerBase
{
	protected override CommandGroup2 Options
	{
		get
		{
			return new CommandGroup();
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
				// Its result is not passed to EventHub.SavePrimaryList, unlike the other runners; cat is
				// cleared first.
				this.a(second, first, hk.cet);
			}
		}.b();
	}
}

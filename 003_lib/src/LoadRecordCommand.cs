using System.Linq;

sealed class LoadRecordCommand : CommandBase2
{
	public override ushort Order => 4;
	public override string Title => Resources.a(23131);

	protected override string Summary => Resources.a(23136);

	protected override ArgumentSpec[] Parameters => new []
	{
		new ArgumentSpec(Resources.a(23045), Resources.a(23040)),
		new ArgumentSpec(Resources.a(23063), Resources.a(23066))
	};

	public override void Execute(string[] args)
	{
		var pendingResults = new PageFetcher().a(args[3], true);

		new EventSubscriber
		{
			cau = (sender, payload) =>
			{
				var matchedRecord = payload.ccu.FirstOrDefault(record => record.g == args[2]);
				if(matchedRecord == null)
				{
					Logger.b(string.Concat(Resources.a(23015), args[2], Resources.a(23036)));
					return;
				}

				ArrayUtils.a(pendingResults, binding => binding.d.Invoke(matchedRecord, binding.h));
				BindingFinalizer.z(payload.ccu);
			}
		}.b();
	}
}

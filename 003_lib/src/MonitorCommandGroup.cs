internal sealed class MonitorCommandGroup : CommandGroup2
{
	public override string Name
	{
		get
		{
			return ResourceStrings.Lookup(21133);
		}
	}
	public override Command[] Commands
	{
		get
		{
			return new Command[]
			{
				new ProcessInfoCommand(),
				new MonitorPathCommand(),
				new ExclusiveCommand(),
				new ExclusiveWatchCommand(),
				new MonitorFlagCommand(),
				new SubscribeCommand(),
				new PruneCommand()
			};
		}
	}
}

internal sealed class CommandGroup : CommandGroup2
{
	public override string Name
	{
		get
		{
			return ResourceStrings.Lookup(21065);
		}
	}
	public override Command[] Commands
	{
		get
		{
			return new Command[]
			{
				new EventWatchCommand(),
				new StatusWatchCommand(),
				new ReadCommand(),
				new WriteCommand(),
				new AlertWatchCommand(),
				new ListChangesCommand(),
				new CheckCommand()
			};
		}
	}
}

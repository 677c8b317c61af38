/// <summary>
/// The last two commands get this catalog as their Handler, so they can reach the other commands in
/// it.
/// </summary>
internal sealed class CommandCatalog : CommandGroup2
{
	public override string Name
	{
		get
		{
			return ResourceStrings.Lookup(21390);
		}
	}
	public override Command[] Commands
	{
		get
		{
			return new Command[]
			{
				new PrintCommand(),
				new ExportCommand3(),
				new WatchCommand(),
				new CultureListSetting(),
				new PreferredLanguageSetting(),
				new ThemeSetting2(),
				new RetryCountSetting(),
				new DefaultDirectorySetting(),
				new FormattedSetting(),
				new ServiceListCommand
				{
					Handler = this
				},
				new EventWaitProcessor
				{
					Handler = this
				}
			};
		}
	}
}

using System;
using System.Linq;

internal sealed class SkipArgsCommand : Command
{
	public override string Name => ResourceStrings.Lookup(8355);

	public override ushort ArgumentCount => 3;

	protected override CommandGroup2 Factory => new RootMenu();

	public override void Execute()
	{
		new ConfigCatalog().Run(Array.Empty<string>());
	}

	public override void Execute(string[] args)
	{
		// The first argument is dropped and the rest go to ConfigCatalog, which also receives this
		// command's IsEnabled.
		new ConfigCatalog
		{
			IsEnabled = this.IsEnabled
		}.Run(args.Skip(1).ToArray());
	}
}

using System;
using System.Linq;

internal sealed class DefaultCommand : Command
{
	public override string Name
	{
		get
		{
			return ResourceStrings.Lookup(19837);
		}
	}
	public override ushort ArgumentCount
	{
		get
		{
			return 3;
		}
	}
	protected override CommandGroup2 CommandFactory
	{
		get
		{
			return new MainCommandGroup();
		}
	}
	/// <summary>
	/// With no arguments, this runs the list command with an empty argument array.
	/// </summary>
	public override void Run()
	{
		new ListCommand().Run(Array.Empty<string>());
	}
	/// <summary>
	/// Drops the first argument and carries IsEnabled over before handing the rest to the list
	/// command.
	/// </summary>
	public override void Execute(string[] args)
	{
		new ListCommand
		{
			IsEnabled = base.IsEnabled
		}.Run(args.Skip(1).ToArray<string>());
	}
}

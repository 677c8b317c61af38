/*
 * Command named "Detect" that takes no options and does not prompt: it prints the owner's current
 * text as numbered lines and does not save settings.
 */
using System;

internal sealed class HelpCommand : AppCommand
{
	public HelpCommand(ConsoleApp plugin) : base(plugin)
	{
	}

	public override string Name
	{
		get
		{
			return "Detect";
		}
	}

	protected override string Description
	{
		get
		{
			return ResourceStrings.Lookup(11564) + base.Owner.CommandName + ResourceStrings.Lookup(11544);
		}
	}

	protected override HelpOption[] Options
	{
		get
		{
			// With no options, ArgumentCount is 2.
			return Array.Empty<HelpOption>();
		}
	}

	public override Action<AppSettings2> CreateAction(string[] args)
	{
		return new Action<AppSettings2>(this.PrintList);
	}

	private void PrintList(AppSettings2 attempt)
	{
		Console.WriteLine(this.Owner.CreateParser(this.Owner.ReadValue(attempt)).ToNumberedText());
	}
}

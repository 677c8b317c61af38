/*
 * Base for prompting commands: they require arguments, run under ApplyRunner, save settings after
 * the action, and list the /host switch in verbose help.
 */
using System;

internal abstract class PromptedCommand : AppCommand
{
	protected PromptedCommand(ConsoleApp plugin) : base(plugin)
	{
	}

	protected override bool PromptsByDefault
	{
		get
		{
			return true;
		}
	}

	public override void PrintHelp()
	{
		base.PrintHelp();
		bool verbose = this.Owner.IsVerbose;
		if (verbose)
		{
			Console.WriteLine("/host  or ...         the specified host file will be used");
		}
	}
}

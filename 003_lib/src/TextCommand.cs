/*
 * Command that appends one line to the owner's text, reusing the text's existing line ending, and
 * writes the result back through Owner.Apply.
 */
using System;

internal sealed class TextCommand : PromptedCommand
{
	public TextCommand(ConsoleApp plugin) : base(plugin)
	{
	}

	public override string Name
	{
		get
		{
			return "Add";
		}
	}

	protected override string Description
	{
		get
		{
			return "rdpguard add [/file|/host] " + this.Owner.CommandName;
		}
	}

	protected override HelpOption[] Options
	{
		get
		{
			return new HelpOption[]
			{
				new HelpOption(this.Owner.CommandName, "name_or_ipaddress " + this.Owner.CommandName + " to add, for example \"127.0.0.1\"")
				{
					Note = this.Owner.CommandKey
				}
			};
		}
	}

	public override Action<AppSettings2> CreateAction(string[] args)
	{
		TextCommand.TextArgument argument = new TextCommand.TextArgument
		{
			Command = this,
			Argument = args[2]
		};
		// This early check on an empty parser makes whitespace-only or multi-line input throw a
		// FormatException before the waiter runs. AppendItem validates the line again when the
		// action is applied.
		this.Owner.CreateParser("").ValidateItem(argument.Argument);
		return new Action<AppSettings2>(argument.Apply);
	}

	private sealed class TextArgument
	{
		public TextCommand Command;
		public string Argument;
		internal void Apply(AppSettings2 attempt)
		{
			this.Command.Owner.Apply(attempt, this.Command.Owner.CreateParser(this.Command.Owner.ReadValue(attempt)).AppendItem(this.Argument));
		}
	}
}

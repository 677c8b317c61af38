/*
 * Command that deletes one numbered line from the owner's text and writes the result back through
 * Owner.Apply.
 */
using System;

internal sealed class RemoveCommand : PromptedCommand
{
	public RemoveCommand(ConsoleApp plugin) : base(plugin)
	{
	}

	public override string Name
	{
		get
		{
			return "Remove";
		}
	}

	protected override string Description
	{
		get
		{
			return "rdpguard delete [/file|/host] " + this.Owner.CommandName;
		}
	}

	protected override HelpOption[] Options
	{
		get
		{
			return new HelpOption[]
			{
				new HelpOption(ResourceStrings.Lookup(11908), "Number of the " + this.Owner.Name + " to remove, 1 is the first")
				{
					Note = this.Owner.CommandKey
				}
			};
		}
	}

	public override Action<AppSettings2> CreateAction(string[] args)
	{
		// args[2] holds the single option, the row number. "0" or "x" fail here, but a row past
		// the line count only fails later in TextEditor.FindItem, when the action runs.
		return new Action<AppSettings2>(new RemoveCommand.RemoveArguments
		{
			Command = this,
			Index = TextEditor.ParsePositiveInt(args[2])
		}.Apply);
	}

	private sealed class RemoveArguments
	{
		public RemoveCommand Command;
		public int Index;

		internal void Apply(AppSettings2 attempt)
		{
			this.Command.Owner.Apply(attempt, this.Command.Owner.CreateParser(this.Command.Owner.ReadValue(attempt)).RemoveItem(this.Index));
		}
	}
}

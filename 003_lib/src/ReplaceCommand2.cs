/*
 * Command that replaces the text of one numbered line, keeps that line's terminator, and writes
 * the result back through Owner.Apply.
 */
using System;

internal sealed class ReplaceCommand2 : PromptedCommand
{
	public ReplaceCommand2(ConsoleApp plugin) : base(plugin)
	{
	}

	public override string Name
	{
		get
		{
			return "Modify";
		}
	}

	protected override string Description
	{
		get
		{
			return "rdpguard modify [/file|/host] " + this.Owner.CommandName;
		}
	}

	protected override HelpOption[] Options
	{
		get
		{
			return new HelpOption[]
			{
				new HelpOption("line", "Line of the " + this.Owner.Name + " to modify, 1 is the first"),
				new HelpOption(this.Owner.CommandName, "Hostname " + this.Owner.CommandName + " to modify, for example \"127.0.0.1\"")
				{
					Note = this.Owner.CommandKey
				}
			};
		}
	}

	public override Action<AppSettings2> CreateAction(string[] args)
	{
		// With two options ArgumentCount is 4: args[2] is the row and args[3] is the new text.
		ReplaceCommand2.ReplaceArguments arguments = new ReplaceCommand2.ReplaceArguments
		{
			Command = this,
			Index = TextEditor.ParsePositiveInt(args[2]),
			Text = args[3]
		};
		// Validating against an empty parser rejects blank or multi-line text before the waiter
		// starts. ReplaceItem checks it again against the real content.
		this.Owner.CreateParser("").ValidateItem(arguments.Text);
		return new Action<AppSettings2>(arguments.Apply);
	}

	private sealed class ReplaceArguments
	{
		public ReplaceCommand2 Command;
		public int Index;
		public string Text;

		internal void Apply(AppSettings2 attempt)
		{
			this.Command.Owner.Apply(attempt, this.Command.Owner.CreateParser(this.Command.Owner.ReadValue(attempt)).ReplaceItem(this.Index, this.Text));
		}
	}
}

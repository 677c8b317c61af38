/*
 * Base for commands that read or change one value of a T0 item, chosen by the mode word in
 * arguments[2]. Execute looks that word up. Group mode hands the call to Owner, and any other mode
 * goes to the subclass's Dispatch, which relies on FormatItem and ApplyTo. Logger starts out
 * writing to the console.
 */
using System;
using System.Linq;

internal abstract class CommandBase5<T0> : CommandWithHelp
{
	public abstract string FormatItem(T0 item);

	public abstract void ApplyTo(T0 item, string value);

	protected virtual CommandGroup2 Owner
	{
		get
		{
			return null;
		}
	}

	protected abstract void Dispatch(Mode mode, string[] arguments);

	public override ushort ArgumentCount
	{
		get
		{
			return 3;
		}
	}

	public override void PrintHelp()
	{
		CommandGroup2 owner = this.Owner;
		bool flag = owner != null;
		if (flag)
		{
			// The owner runs with no arguments first, so its output comes before this command's
			// own help text.
			owner.Run(Array.Empty<string>());
		}
		ConsoleWriter.WriteMarkup(string.Concat(new string[]
		{
			string.Empty,
			ResourceStrings.Lookup(15008),
			this.Description,
			ResourceStrings.Lookup(15086),
			this.FormatHeader(ResourceStrings.Lookup(15077) + this.OptionsText),
			ResourceStrings.Lookup(15046),
			this.Name,
			(this.RequiresArguments ? ResourceStrings.Lookup(15153) : string.Empty),
			ResourceStrings.Lookup(15202),
			this.Description,
			ResourceStrings.Lookup(15086),
			this.FormatHeader(ResourceStrings.Lookup(15189)),
			ResourceStrings.Lookup(15046)
		}));
	}

	public override void Execute(string[] arguments)
	{
		// arguments[2] must exist, so callers need at least three arguments for any mode.
		Mode mode = Registry2.Modes[arguments[2]];
		if (Mode.Group != mode)
		{
			this.Dispatch(mode, arguments);
			return;
		}
		CommandGroup2 owner = this.Owner;
		if (owner != null)
		{
			owner.IsEnabled = this.IsEnabled;
			// The owner gets this command's enabled state first. Skip(1) drops the first token, so
			// ["a","b","c"] reaches the owner as ["b","c"].
			owner.Run(arguments.Skip(1).ToArray<string>());
			return;
		}
		// With no owner, group mode only warns and runs nothing.
		ConsoleWriter.WriteWarning(ResourceStrings.Lookup(15303));
	}

	protected CommandBase5()
	{
		// This is the default sink for Dispatch output. Subclasses can replace it to send output
		// elsewhere.
		this.Logger = delegate(string text)
		{
			Console.WriteLine(text);
		};
	}

	protected Action<string> Logger;
}

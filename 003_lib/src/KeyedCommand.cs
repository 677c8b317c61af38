/*
 * Sets several sibling commands in one call. BindingParser parses the text in arguments[2] against
 * the sibling names, and the subclass's ApplyEntries applies the result. Name, description and
 * help option come from resource strings, and the description includes the executor's name.
 */
using System.Collections.Generic;
using System.Linq;

internal abstract partial class KeyedCommand<T0> : FilteredCommand2<T0>
{
	public override ushort ArgumentCount
	{
		get
		{
			return 3;
		}
	}

	public override string Name
	{
		get
		{
			return ResourceStrings.Lookup(15383);
		}
	}

	protected override string Description
	{
		get
		{
			return ResourceStrings.Lookup(15379) + this.Executor.Name + ResourceStrings.Lookup(15468);
		}
	}

	protected override HelpOption[] Options
	{
		get
		{
			return new HelpOption[]
			{
				new HelpOption(ResourceStrings.Lookup(15454), ResourceStrings.Lookup(15533))
			};
		}
	}

	protected override void ExecuteItems(T0[] items, string[] arguments)
	{
		// Cast back to Command to reach Name, since T0 has no constraint. The items came from
		// Executor.Commands, so the cast holds.
		Command[] source = Enumerable.ToArray<Command>(Enumerable.Cast<Command>(items));
		// ArgumentCount is 3, so index 2 is the last expected token.
		string text = arguments[2];
		// Parses arguments[2] against the sibling names only. The name-to-value pairs go to
		// ApplyEntries.
		Dictionary<string, string> bindings = BindingParser.ParseOptions(text, Enumerable.Select<Command, string>(source, (Command c) => c.Name));
		this.ApplyEntries(items, bindings);
	}

	protected abstract void ApplyEntries(T0[] items, Dictionary<string, string> values);
}

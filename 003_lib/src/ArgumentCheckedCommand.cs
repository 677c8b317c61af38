using System;

internal sealed class ArgumentCheckedCommand : FilteredOptionBase
{
	protected override CommandGroup2 CommandFactory
	{
		get
		{
			return new ListCommand();
		}
	}
	protected override HelpOption[] Options
	{
		get
		{
			return new HelpOption[]{new HelpOption(ResourceStrings.Lookup(20629), ResourceStrings.Lookup(20621))
			{
				Note = ResourceStrings.Lookup(20687),
				DefaultValue = ResourceStrings.Lookup(20780)
			} };
		}
	}
	/// <summary>
	/// args[2] must hold non-blank text and is checked before the watched run begins, so bad input
	/// never reaches the list.
	/// </summary>
	public override void Execute(string[] args)
	{
		ArgumentCheckedCommand.ArgumentsContext context = new ArgumentCheckedCommand.ArgumentsContext();
		context.Owner = this;
		context.Arguments = args;
		string text = context.Arguments[2];
		if (string.IsNullOrWhiteSpace(text))
		{
			throw new FormatException(ResourceStrings.Lookup(20896));
		}
		ListCommand.RunWatched(context.Apply, base.IsEnabled);
	}
	private sealed class ArgumentsContext
	{
		public ArgumentCheckedCommand Owner;
		public string[] Arguments;
		public ArgumentsContext()
		{
		}
		/// <summary>
		/// Filters the current items using the arguments stored on this context.
		/// </summary>
		internal AddressRule[] Apply(AddressRule[] items)
		{
			return this.Owner.ResolveFilteredItems(this.Arguments, items);
		}
	}
}

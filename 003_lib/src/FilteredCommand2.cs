/*
 * Acts on sibling commands. Execute takes the Executor's commands of type T0 and leaves out any
 * with this command's own name. It then passes them, with the arguments, to ExecuteItems.
 */
using System.Linq;

internal abstract class FilteredCommand2<T0> : CommandWithHelp
{
	public CommandGroup2 Handler;

	protected override CommandGroup2 Executor
	{
		get
		{
			return this.Handler;
		}
	}

	protected abstract void ExecuteItems(T0[] items, string[] arguments);

	public override void Execute(string[] arguments)
	{
		// The name check keeps this command out of its own item list.
		this.ExecuteItems(Enumerable.ToArray<T0>(Enumerable.Cast<T0>(Enumerable.ToArray<Command>(Enumerable.Where<Command>(this.Executor.Commands, (Command c) => c is T0 && this.Name != c.Name)))), arguments);
	}
}

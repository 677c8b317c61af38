using System;

/// <summary>
/// The event runners are the primary-list commands of ListCommandBases.cs under other names: Options
/// is the group (it hides the help options' name), Run gets the whole argument array, and
/// EventSubscriber2 waits for the primary list (cat = ShouldPrepare, cau = Succeeded, b = RunAndWait).
/// </summary>
internal abstract class ArgsRunnerBase : SortedCommand
{
	protected new virtual CommandGroup2 Options => null;

	protected override CommandGroup2 Group => Options;

	public abstract void Run(string[] args);

	public override void Execute(string[] args) => Run(args);

	protected AddressRule[] a(string[] args, AddressRule[] items) => b(args, items);
}

internal abstract class CounterRunnerBase : SortedWatchCommand
{
	protected new virtual CommandGroup2 Options => null;

	protected override CommandGroup2 Group => Options;

	public abstract void Run(string[] args);

	public override void Execute(string[] args) => Run(args);

	protected AddressRule[] a(string[] args, AddressRule[] items) => b(args, items);
}

/// <summary>
/// Writes the list to a file: args[2] is the format, args[3] the path.
/// </summary>
internal abstract class ConditionRunnerBase : ProjectedCommand
{
	protected new virtual CommandGroup2 Options => null;

	protected override CommandGroup2 Group => Options;

	public abstract void Run(string[] args);

	public override void Execute(string[] args) => Run(args);

	protected bool a(string[] args, out FilterKind format, out string path) => TryParseArguments(args, out format, out path);

	protected void a(string path, FilterKind format, AddressRule[] items) => WriteFile(path, format, items);
}

/// <summary>
/// Reads the list from a file: args[2] is the format, args[3] the path.
/// </summary>
internal abstract class DispatchRunnerBase : FilteredCommand
{
	protected new virtual CommandGroup2 Options => null;

	protected override CommandGroup2 Group => Options;

	public abstract void Run(string[] args);

	public override void ExecuteSubscribe(string[] args) => Run(args);

	protected bool a(string[] args, out FilterKind format, out string path) => TryParseArguments(args, out format, out path);

	protected AddressRule[] a(string path, FilterKind format) => ReadFile(path, format);
}

internal sealed class ProcessEventArgs : EventArgs
{
	public AddressRule[] cet;
}

internal sealed class EventSubscriber2
{
	public bool cat = true;

	public EventHandler<ProcessEventArgs> cau;

	public void b()
	{
		new ConnectionEventSource
		{
			ShouldPrepare = cat,
			Succeeded = (sender, e) => cau?.Invoke(sender, new ProcessEventArgs { cet = e.Items })
		}.RunAndWait();
	}
}

using System;

/// <summary>
/// The loaders are the address-list commands of ListCommandBases.cs under other names: Run gets the
/// whole argument array, CreateHandler is the group, LoadRunner waits for the primary list and
/// ChainedLoadRunner for the secondary list.
/// </summary>
internal abstract class LoaderBase : SortedCommand
{
	public abstract void Run(string[] args);

	public override void Execute(string[] args) => Run(args);

	protected AddressRule[] Build(string[] args, AddressRule[] data) => b(args, data);
}

internal abstract class ChainedLoaderBase : SortedWatchCommand
{
	public abstract void Run(string[] args);

	public override void Execute(string[] args) => Run(args);

	protected AddressRule[] Build(string[] args, AddressRule[] data) => b(args, data);
}

/// <summary>
/// Writes the list to a file: args[2] is the format, args[3] the path.
/// </summary>
internal abstract class ParameterizedLoaderBase : ProjectedCommand
{
	public abstract void Run(string[] args);

	public override void Execute(string[] args) => Run(args);

	protected bool TryParse(string[] args, out FilterKind format, out string path) => TryParseArguments(args, out format, out path);

	protected void Apply(string path, FilterKind format, AddressRule[] data) => WriteFile(path, format, data);
}

/// <summary>
/// Reads the list from a file: args[2] is the format, args[3] the path.
/// </summary>
internal abstract class SimpleLoaderBase : FilteredCommand
{
	public abstract void Run(string[] args);

	public override void ExecuteSubscribe(string[] args) => Run(args);

	protected bool TryParse(string[] args, out FilterKind format, out string path) => TryParseArguments(args, out format, out path);

	protected AddressRule[] Build(string path, FilterKind format) => ReadFile(path, format);
}

internal sealed class LoadEventArgs : EventArgs
{
	public AddressRule[] Data;
}

/// <summary>
/// Requests the primary list and runs Completed with it; ShowProgress also follows later changes
/// (EventWaiter.ShouldPrepare).
/// </summary>
internal class LoadRunner
{
	public bool ShowProgress = true;

	public EventHandler<LoadEventArgs> Completed;

	protected virtual EventWaiter<DataBundle> CreateSource() => new ConnectionEventSource();

	public void Start()
	{
		var source = CreateSource();
		source.ShouldPrepare = ShowProgress;
		source.Succeeded = (sender, e) => Completed?.Invoke(sender, new LoadEventArgs { Data = e.Items });
		source.RunAndWait();
	}
}

/// <summary>
/// LoadRunner for the secondary list.
/// </summary>
internal sealed class ChainedLoadRunner : LoadRunner
{
	protected override EventWaiter<DataBundle> CreateSource() => new MonitorEventSource();
}

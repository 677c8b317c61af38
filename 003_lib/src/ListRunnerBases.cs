using System;

/// <summary>
/// Another naming of the address-list commands of ListCommandBases.cs: Parser or Formatter is the
/// group, ExportRunner waits for the primary list and ProcessRunner for the secondary list
/// (aam = ShouldPrepare, aan = Succeeded with the items in aet, b = RunAndWait).
/// </summary>
internal abstract class MultiCommandBase : SortedCommand
{
	protected virtual CommandGroup2 Parser => null;

	protected virtual CommandGroup2 Formatter => null;

	protected override CommandGroup2 Group => Parser ?? Formatter;

	protected AddressRule[] a(string[] args, AddressRule[] items) => b(args, items);
}

internal abstract class SingleCommandBase : SortedWatchCommand
{
	protected virtual CommandGroup2 Parser => null;

	protected virtual CommandGroup2 Formatter => null;

	protected override CommandGroup2 Group => Parser ?? Formatter;

	protected AddressRule[] a(string[] args, AddressRule[] items) => b(args, items);
}

/// <summary>
/// Writes the list to a file: args[2] is the format, args[3] the path.
/// </summary>
internal abstract class FilterCommandBase : ProjectedCommand
{
	protected virtual CommandGroup2 Parser => null;

	protected virtual CommandGroup2 Formatter => null;

	protected override CommandGroup2 Group => Parser ?? Formatter;

	protected bool a(string[] args, out FilterKind format, out string path) => TryParseArguments(args, out format, out path);

	protected void a(string path, FilterKind format, AddressRule[] items) => WriteFile(path, format, items);
}

/// <summary>
/// Reads the list from a file: args[2] is the format, args[3] the path.
/// </summary>
internal abstract class FilterAllCommandBase : FilteredCommand
{
	protected virtual CommandGroup2 Parser => null;

	protected virtual CommandGroup2 Formatter => null;

	protected override CommandGroup2 Group => Parser ?? Formatter;

	protected bool a(string[] args, out FilterKind format, out string path) => TryParseArguments(args, out format, out path);

	protected AddressRule[] a(string path, FilterKind format) => ReadFile(path, format);
}

internal sealed class RunnerEventArgs : EventArgs
{
	public AddressRule[] aet;
}

internal abstract class ListRunnerBase
{
	public bool aam = true;

	public EventHandler<RunnerEventArgs> aan;

	protected abstract EventWaiter<DataBundle> CreateSource();

	public void b()
	{
		var source = CreateSource();
		source.ShouldPrepare = aam;
		source.Succeeded = (sender, e) => aan?.Invoke(sender, new RunnerEventArgs { aet = e.Items });
		source.RunAndWait();
	}
}

internal sealed class ExportRunner : ListRunnerBase
{
	protected override EventWaiter<DataBundle> CreateSource() => new ConnectionEventSource();
}

internal sealed class ProcessRunner : ListRunnerBase
{
	protected override EventWaiter<DataBundle> CreateSource() => new MonitorEventSource();
}

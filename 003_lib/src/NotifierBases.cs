using System;

/// <summary>
/// The notifiers are the primary-list commands of ListCommandBases.cs under other names: the
/// *Job property is the group, the Process* method gets the whole argument array, and NotifyTask
/// waits for the primary list.
/// </summary>
internal interface Candidate
{
	bool CheckArgs(string[] args, int count);
}

internal abstract class ChangeNotifierBase : SortedCommand, Candidate
{
	protected virtual CommandGroup2 CurrentJob => null;

	protected override CommandGroup2 Group => CurrentJob;

	public abstract void ProcessChanges(string[] args);

	public override void Execute(string[] args) => ProcessChanges(args);

	protected AddressRule[] Describe(string[] args, AddressRule[] value) => b(args, value);

	bool Candidate.CheckArgs(string[] args, int count) => NotifierArgs.Check(this, args, count);
}

internal abstract class ReloadNotifierBase : SortedWatchCommand, Candidate
{
	protected virtual CommandGroup2 ActiveJob => null;

	protected override CommandGroup2 Group => ActiveJob;

	public abstract void ProcessReloads(string[] args);

	public override void Execute(string[] args) => ProcessReloads(args);

	protected AddressRule[] Describe(string[] args, AddressRule[] value) => b(args, value);

	bool Candidate.CheckArgs(string[] args, int count) => NotifierArgs.Check(this, args, count);
}

/// <summary>
/// Reads the list from a file: args[2] is the format, args[3] the path.
/// </summary>
internal abstract class ErrorNotifierBase : FilteredCommand
{
	protected virtual CommandGroup2 NextJob => null;

	protected override CommandGroup2 Group => NextJob;

	public abstract void ProcessErrors(string[] args);

	public override void ExecuteSubscribe(string[] args) => ProcessErrors(args);

	protected bool ParseArgs(string[] args, out FilterKind format, out string path) => TryParseArguments(args, out format, out path);

	protected AddressRule[] Describe(string path, FilterKind format) => ReadFile(path, format);
}

/// <summary>
/// Writes the list to a file: args[2] is the format, args[3] the path.
/// </summary>
internal abstract class ValueNotifierBase : ProjectedCommand
{
	protected virtual CommandGroup2 PendingJob => null;

	protected override CommandGroup2 Group => PendingJob;

	public abstract void ProcessValues(string[] args);

	public override void Execute(string[] args) => ProcessValues(args);

	protected bool ParseArgs(string[] args, out FilterKind format, out string path) => TryParseArguments(args, out format, out path);

	protected void Store(string path, FilterKind format, AddressRule[] value) => WriteFile(path, format, value);
}

internal static class NotifierArgs
{
	/// <summary>
	/// Too few arguments print the command's help, with exit code 1 as CommandGroup2 gives.
	/// </summary>
	public static bool Check(Command command, string[] args, int count)
	{
		if (args.Length >= count)
			return true;
		Environment.ExitCode = 1;
		command.PrintHelp();
		return false;
	}
}

internal sealed class NotifyEventArgs : EventArgs
{
	public AddressRule[] Value;
}

/// <summary>
/// Requests the primary list and runs Handler with it; Buffered also follows later changes
/// (EventWaiter.ShouldPrepare).
/// </summary>
internal sealed class NotifyTask
{
	public bool Buffered = true;

	public EventHandler<NotifyEventArgs> Handler;

	public void Run()
	{
		new ConnectionEventSource
		{
			ShouldPrepare = Buffered,
			Succeeded = (sender, e) => Handler?.Invoke(sender, new NotifyEventArgs { Value = e.Items })
		}.RunAndWait();
	}
}

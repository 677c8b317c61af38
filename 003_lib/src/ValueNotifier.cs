/// <summary>
/// Provides the value storing command.
/// </summary>
internal sealed class ValueNotifier : ValueNotifierBase
{
    /// <inheritdoc />
    protected override CommandGroup2 PendingJob => new CommandGroup();

    /// <inheritdoc />
    public override void ProcessValues(string[] args)
    {
        // Invalid arguments stop the command before any value is stored.
        if (!this.ParseArgs(args, out var name, out var id))
            return;

        new NotifyTask
        {
            // Unbuffered, so each notified value is stored under the parsed id and name as it
            // arrives.
            Buffered = false,
            Handler = (s, e) => this.Store(id, name, e.Value),
        }.Run();
    }
}

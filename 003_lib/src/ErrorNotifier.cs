/// <summary>
/// Provides the error notification command.
/// </summary>
internal sealed class ErrorNotifier : ErrorNotifierBase
{
    /// <inheritdoc />
    protected override CommandGroup2 NextJob => new CommandGroup();

    /// <inheritdoc />
    public override void ProcessErrors(string[] args)
    {
        // Invalid arguments stop the command before any error is published.
        if (!this.ParseArgs(args, out var name, out var id))
            return;

        new NotifyTask
        {
            // The description uses only the parsed id and name, not the notified value.
            Handler = (s, e) => EventHub.SavePrimaryList(this.Describe(id, name)),
        }.Run();
    }
}

/// <summary>
/// Provides the reload notification command.
/// </summary>
internal sealed class ReloadNotifier : ReloadNotifierBase
{
    /// <inheritdoc />
    protected override CommandGroup2 ActiveJob => new CommandGroup();

    /// <inheritdoc />
    public override void ProcessReloads(string[] args)
    {
        // Fewer than three arguments ends the command without publishing anything.
        if (!((Candidate)this).CheckArgs(args, 3))
            return;

        new NotifyTask
        {
            // Each notified value is published with the full argument array as context.
            Handler = (s, e) => EventHub.SavePrimaryList(this.Describe(args, e.Value)),
        }.Run();
    }
}

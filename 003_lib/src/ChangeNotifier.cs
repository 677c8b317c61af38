/// <summary>
/// Provides the change notification command.
/// </summary>
internal sealed class ChangeNotifier : ChangeNotifierBase
{
    /// <inheritdoc />
    protected override CommandGroup2 CurrentJob => new CommandGroup();

    /// <inheritdoc />
    public override void ProcessChanges(string[] args)
    {
        // Fewer than three arguments ends the command without publishing anything.
        if (!((Candidate)this).CheckArgs(args, 3))
            return;

        new NotifyTask
        {
            // The full argument array, not parsed fields, is described together with each notified
            // value.
            Handler = (s, e) => EventHub.SavePrimaryList(this.Describe(args, e.Value)),
        }.Run();
    }
}

sealed class DirectoryListCommand : MultiCommandBase
{
    protected override CommandGroup2 Parser { get => new MonitorCommandGroup(); }

    public override void Execute(string[] args)
    {
        new ProcessRunner
        {
            aan = (s, e) => EventHub.SaveSecondaryList(a(args, e.aet))
        }.b();
    }
}

sealed class FileListCommand : SingleCommandBase
{
    protected override CommandGroup2 Parser => new MonitorCommandGroup();

    public override void Execute(string[] args)
    {
        new ProcessRunner
        {
            aan = (s, e) => EventHub.SaveSecondaryList(a(args, e.aet))
        }.b();
    }
}

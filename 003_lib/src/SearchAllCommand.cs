sealed class SearchAllCommand : FilterAllCommandBase
{
    protected override CommandGroup2 Parser => new MonitorCommandGroup();

    public override void Execute(string[] args)
    {
        if (!a(args, out var first, out var second))
            return;

        new ProcessRunner
        {
            aan = (s, e) => EventHub.SaveSecondaryList(a(second, first))
        }.b();
    }
}

sealed class SearchCommand : FilterCommandBase
{
    protected override CommandGroup2 Parser => new MonitorCommandGroup();

    public override void Execute(string[] args)
    {
        if (!a(args, out var first, out var second))
            return;

        new ProcessRunner
        {
            aam = false,
            aan = (s, e) => a(second, first, e.aet)
        }.b();
    }
}

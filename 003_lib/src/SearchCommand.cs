sealed class SearchCommand : FilterCommandBase
{
    protected override ResultParser Parser => new PlainResultParser();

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

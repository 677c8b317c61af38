sealed class SearchAllCommand : FilterAllCommandBase
{
    protected override ResultParser Parser => new PlainResultParser();

    public override void Execute(string[] args)
    {
        if (!a(args, out var first, out var second))
            return;

        new ProcessRunner
        {
            aan = (s, e) => Finisher.s(a(second, first))
        }.b();
    }
}

sealed class ImportAllCommand : FilterAllCommandBase
{
    protected override ResultParser Formatter => new DetailedResultParser();

    public override void Execute(string[] args)
    {
        if (!a(args, out var first, out var second))
            return;

        new ExportRunner
        {
            aan = (s, e) => Finisher.q(a(second, first))
        }.b();
    }
}

sealed class ImportCommand : FilterCommandBase
{
    protected override CommandGroup2 Formatter => new CommandGroup();

    public override void Execute(string[] args)
    {
        if (!a(args, out var first, out var second))
            return;

        new ExportRunner
        {
            aam = false,
            aan = (s, e) => a(second, first, e.aet)
        }.b();
    }
}

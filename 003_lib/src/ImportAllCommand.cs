sealed class ImportAllCommand : FilterAllCommandBase
{
    protected override CommandGroup2 Formatter => new CommandGroup();

    public override void Execute(string[] args)
    {
        if (!a(args, out var first, out var second))
            return;

        new ExportRunner
        {
            aan = (s, e) => EventHub.SavePrimaryList(a(second, first))
        }.b();
    }
}

sealed class ExportAllCommand : MultiCommandBase
{
    protected override CommandGroup2 Formatter { get => new CommandGroup(); }

    public override void Execute(string[] args)
    {
        new ExportRunner
        {
            aan = (s, e) => EventHub.SavePrimaryList(a(args, e.aet))
        }.b();
    }
}

sealed class ExportAllCommand : MultiCommandBase
{
    protected override ResultParser Formatter { get => new DetailedResultParser(); }

    public override void Execute(string[] args)
    {
        new ExportRunner
        {
            aan = (s, e) => Finisher.q(a(args, e.aet))
        }.b();
    }
}

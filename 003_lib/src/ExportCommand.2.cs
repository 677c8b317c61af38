sealed class ExportCommand : SingleCommandBase
{
    protected override ResultParser Formatter => new DetailedResultParser();

    public override void Execute(string[] args)
    {
        new ExportRunner
        {
            aan = (s, e) => Finisher.q(a(args, e.aet))
        }.b();
    }
}

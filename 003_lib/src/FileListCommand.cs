sealed class FileListCommand : SingleCommandBase
{
    protected override ResultParser Parser => new PlainResultParser();

    public override void Execute(string[] args)
    {
        new ProcessRunner
        {
            aan = (s, e) => Finisher.s(a(args, e.aet))
        }.b();
    }
}

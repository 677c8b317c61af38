sealed class DirectoryListCommand : MultiCommandBase
{
    protected override ResultParser Parser { get => new PlainResultParser(); }

    public override void Execute(string[] args)
    {
        new ProcessRunner
        {
            aan = (s, e) => Finisher.s(a(args, e.aet))
        }.b();
    }
}

internal sealed class ArgumentLoader : ParameterizedLoaderBase
{
    protected override CommandGroup2 CreateHandler => new MonitorCommandGroup();

    public override void Run(string[] args)
    {
        if (!TryParse(args, out var second, out var first))
            return;
        new ChainedLoadRunner
        {
            ShowProgress = false,
            Completed = (sender, e) => Apply(first, second, e.Data)
        }.Start();
    }
}

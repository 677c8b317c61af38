internal sealed class ChainedLoader : ChainedLoaderBase
{
    protected override CommandGroup2 CreateHandler => new MonitorCommandGroup();

    public override void Run(string[] args)
    {
        new ChainedLoadRunner
        {
            Completed = (sender, e) => EventHub.SaveSecondaryList(Build(args, e.Data))
        }.Start();
    }
}

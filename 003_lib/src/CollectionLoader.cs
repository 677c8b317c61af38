internal sealed class CollectionLoader : SimpleLoaderBase
{
    protected override CommandGroup2 CreateHandler => new MonitorCommandGroup();

    public override void Run(string[] args)
    {
        if (!TryParse(args, out var second, out var first))
            return;
        new ChainedLoadRunner
        {
            Completed = (sender, e) => EventHub.SaveSecondaryList(Build(first, second))
        }.Start();
    }
}

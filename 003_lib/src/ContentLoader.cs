internal sealed class ContentLoader : LoaderBase
{
    protected override CommandGroup2 CreateHandler => new CommandGroup();

    public override void Run(string[] args)
    {
        new LoadRunner
        {
            Completed = (sender, e) => EventHub.SavePrimaryList(Build(args, e.Data))
        }.Start();
    }
}

internal sealed class SimpleLoader : SimpleLoaderBase
{
    protected override CommandGroup2 CreateHandler => new CommandGroup();

    public override void Run(string[] args)
    {
        if (!TryParse(args, out var second, out var first))
            return;
        new LoadRunner
        {
            Completed = (sender, e) => EventHub.SavePrimaryList(Build(first, second))
        }.Start();
    }
}

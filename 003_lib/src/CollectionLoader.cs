internal sealed class CollectionLoader : SimpleLoaderBase
{
    protected override Provider CreateHandler => new AlternateRequestHandler();

    public override void Run(string[] args)
    {
        if (!TryParse(args, out var second, out var first))
            return;
        new ChainedLoadRunner
        {
            Completed = (sender, e) => Hub.PrintChained(Build(first, second))
        }.Start();
    }
}

internal sealed class ChainedContentLoader : LoaderBase
{
    protected override Provider CreateHandler => new AlternateRequestHandler();

    public override void Run(string[] args)
    {
        new ChainedLoadRunner
        {
            Completed = (sender, e) => Hub.PrintChained(Build(args, e.Data))
        }.Start();
    }
}

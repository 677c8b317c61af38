internal sealed class ContentLoader : LoaderBase
{
    protected override Provider CreateHandler => new DefaultRequestHandler();

    public override void Run(string[] args)
    {
        new LoadRunner
        {
            Completed = (sender, e) => Hub.Print(Build(args, e.Data))
        }.Start();
    }
}

internal sealed class SimpleLoader : SimpleLoaderBase
{
    protected override Provider CreateHandler => new DefaultRequestHandler();

    public override void Run(string[] args)
    {
        if (!TryParse(args, out var second, out var first))
            return;
        new LoadRunner
        {
            Completed = (sender, e) => Hub.Print(Build(first, second))
        }.Start();
    }
}

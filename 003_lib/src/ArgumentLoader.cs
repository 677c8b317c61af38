internal sealed class ArgumentLoader : ParameterizedLoaderBase
{
    protected override Provider CreateHandler => new AlternateRequestHandler();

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

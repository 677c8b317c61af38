internal sealed class ParameterizedLoader : ParameterizedLoaderBase
{
    protected override Provider CreateHandler => new DefaultRequestHandler();

    public override void Run(string[] args)
    {
        if (!TryParse(args, out var second, out var first))
            return;
        new LoadRunner
        {
            ShowProgress = false,
            Completed = (sender, e) => Apply(first, second, e.Data)
        }.Start();
    }
}

internal sealed class ParameterizedLoader : ParameterizedLoaderBase
{
    protected override CommandGroup2 CreateHandler => new CommandGroup();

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

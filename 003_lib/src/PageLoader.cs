using System.Collections.Generic;

/// <summary>
/// Provides the page loading command.
/// </summary>
internal sealed class PageLoader : DictionaryCommandBase<LoadContext>
{
    /// <inheritdoc />
    protected override Job CurrentJob => new PageLoadJob();

    /// <inheritdoc />
    public override void ProcessLoads(string[] args)
    {
        // Invalid arguments stop the command before any task runs, so no version is recorded and
        // nothing is loaded.
        if (!this.ParseArgs(args, out var name, out var id))
            return;

        // Runs before the load task so that the version is set from the source timestamp before
        // pages arrive.
        new PrintTask
        {
            Verbose = this.Verbose,
            Handler = (s, e) => LoadContext.Version = e.Item.Source.Timestamp,
        }.Run();

        new LoadTask
        {
            Buffered = false,
            Handler = (s, e) => this.Load(id, name, PageFormatter.Format(e.Page)),
        }.Run();
    }

    /// <inheritdoc />
    protected override Dictionary<string, object> BuildValues(LoadContext context)
    {
        return context.Resolve();
    }
}

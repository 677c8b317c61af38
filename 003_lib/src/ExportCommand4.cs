using System.Collections.Generic;

using rdpguard.lib;


internal sealed class ExportCommand4 : RecordExporter<UserProfile>
{
    protected override CommandGroup2 Group => new RootCommand();

    protected override FilterKind[] Formats => new FilterKind[] { FilterKind.Json, FilterKind.Xml };

    public override void Execute(string[] a)
    {
        FilterKind kind;
        string path;

        if(!this.TryParseArguments(a, out kind, out path))
            return;

        new ProgressNotifier()
        {
            ShouldPrepare = false,
            Succeeded = (sender, e) => this.WriteFile(path, kind, e.Profiles)
        }.RunAndWait();
    }

    protected override Dictionary<string, object> CreateRecordMap(UserProfile a)
    {
        return a.ToDictionary(false);
    }
}

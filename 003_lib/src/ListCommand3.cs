using rdpguard.lib;
using System.Collections.Generic;


internal sealed class ListCommand3 : RecordImporter<UserProfile>
{
    public override bool RequiresArguments => true;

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
            ShouldPrepare = true,
            Succeeded = (sender, e) => EventHub.SaveProfiles(this.ReadFile(path, kind), null)
        }.RunAndWait();
    }

    protected override UserProfile CreateRecord(Dictionary<string, object> a)
    {
        return UserProfile.FromDictionary(a);
    }
}

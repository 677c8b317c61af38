using System.Linq;

using rdpguard.lib;


internal sealed class ExcludeCommand : RecordMapper
{
    public override ushort ArgumentCount => 3;

    public override string Name => ResourceStrings.Lookup(26174);

    public override bool RequiresArguments => true;

    protected override string Description => ResourceStrings.Lookup(20400);

    protected override HelpOption[] Options => new HelpOption[] { base.PrimaryDescriptor };

    public override void Execute(string[] a)
    {
        new ProgressNotifier()
        {
            ShouldPrepare = true,
            Succeeded = (sender, e) =>
            {
                if(a[2] != ResourceStrings.Lookup(26162))
                    RootCommand.FindEntity(a[2], e.Profiles);

                EventHub.SaveProfiles(e.Profiles.Where(i => ResourceStrings.Lookup(26132) != a[2] && i.DisplayName != a[2]).ToArray(), null);
            }
        }.RunAndWait();
    }
}

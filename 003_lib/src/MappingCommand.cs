using System;
using System.Linq;

using rdpguard.lib;


internal sealed class MappingCommand : RecordMapper
{
    public override ushort ArgumentCount => 5;

    public override string Name => ResourceStrings.Lookup(26059);

    public override bool RequiresArguments => true;

    protected override string Description => ResourceStrings.Lookup(26156);

    protected override HelpOption[] Options => new HelpOption[] {
        new HelpOption(ResourceStrings.Lookup(26120), ResourceStrings.Lookup(28226)) { Choices = this.ItemKind.Keys.ToDictionary(i => this.ItemKind[i], i => this.FormatKind[i]), Visible = false },
        new HelpOption(ResourceStrings.Lookup(28342), ResourceStrings.Lookup(28339)) { Choices = this.Category.Keys.ToDictionary(i => this.Category[i], i => this.TargetKind[i]), Visible = false },
        this.SecondaryDescriptor };

    public override void Execute(string[] a)
    {
        UserProfile profile = new UserProfile()
        {
            ActiveProvider = ItemFactory.Create(this.ItemKind[a[2]], null),
            Content = ItemData.Create(this.Category[a[3]])
        };

        this.ApplyDescriptors(profile, BindingParser.ParseOptions(a[4], null), false);

        new ProgressNotifier()
        {
            ShouldPrepare = true,
            Succeeded = (sender, e) =>
            {
                UserProfile[] profiles = new UserProfile[1 + e.Profiles.Length];

                int index = 0;
                foreach(UserProfile current in e.Profiles)
                {
                    profiles[index] = current;
                    index++;
                }

                profiles[index] = profile;

                EventHub.SaveProfiles(profiles, null);
            },
            Finished = (sender, e) => Console.WriteLine(profile.DisplayName ?? "")
        }.RunAndWait();
    }
}

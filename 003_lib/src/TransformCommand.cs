using System;
using System.Linq;
using System.Collections.Generic;

using rdpguard.lib;


internal sealed class TransformCommand : RecordMapper
{
    public override ushort ArgumentCount => 4;

    public override string Name => ResourceStrings.Lookup(26055);

    public override bool RequiresArguments => true;

    protected override string Description => ResourceStrings.Lookup(31852);

    protected override HelpOption[] Options
    {
        get
        {
            HelpOption option = this.SecondaryDescriptor;
            Dictionary<string, string> choices = option.Choices;

            choices[ResourceStrings.Lookup(31894)] = choices[ResourceStrings.Lookup(31894)] + ResourceStrings.Lookup(31882);
            option.Choices[ResourceStrings.Lookup(16477)] = string.Join(ResourceStrings.Lookup(32616), this.ItemKind.Values);
            option.Choices[ResourceStrings.Lookup(32635)] = string.Join(ResourceStrings.Lookup(32616), this.Category.Values);
            option.Note += ResourceStrings.Lookup(32619);

            return new HelpOption[] { base.PrimaryDescriptor, option };
        }
    }

    public override void Execute(string[] a)
    {
        new ProgressNotifier()
        {
            ShouldPrepare = true,
            Succeeded = (sender, e) => EventHub.SaveProfiles(this.Transform(a[2], e.Profiles, a[3]), e.State)
        }.RunAndWait();
    }

    public UserProfile[] Transform(string a, UserProfile[] b, string c)
    {
        Dictionary<string, string> edits = BindingParser.ParseOptions(c, null);

        UserProfile[] matches;

        if(!this.TryFilterByName(a, b, out matches))
            throw new ArgumentException(ResourceStrings.Lookup(16698));

        Dictionary<string, UserProfile> edited = matches.ToDictionary(i => i.DisplayName, i => this.CreateEdited(i, edits));

        return b.Select(i =>
            {
                UserProfile found;
                return edited.TryGetValue(i.DisplayName, out found) ? found : i;
            }).ToArray();
    }

    private UserProfile CreateEdited(UserProfile a, Dictionary<string, string> b)
    {
        string targetName;
        DefaultTarget target = b.TryGetValue(ResourceStrings.Lookup(16745), out targetName) ? this.ItemKind[targetName] : a.ActiveProvider.Target;

        string keyName;
        ItemKey key = b.TryGetValue(ResourceStrings.Lookup(16735), out keyName) ? this.Category[keyName] : a.Content.Key;

        if(target == DefaultTarget.Invalid)
            throw new ArgumentException(ResourceStrings.Lookup(16724) + string.Join(ResourceStrings.Lookup(16817), this.ItemKind.Values));

        if(key == ItemKey.Invalid)
            throw new ArgumentException(ResourceStrings.Lookup(16812) + string.Join(ResourceStrings.Lookup(16817), this.Category.Values));

        if(key == ItemKey.Standalone && target != default(DefaultTarget))
            throw new ArgumentException(ResourceStrings.Lookup(16776));

        UserProfile result = UserProfile.FromXml(a.BuildReport());

        if(target != a.ActiveProvider.Target)
            result.ActiveProvider = ItemFactory.Create(target, null);

        if(key != a.Content.Key)
            result.Content = ItemData.Create(key);

        Dictionary<string, string> remaining = new Dictionary<string, string>(b, StringComparer.OrdinalIgnoreCase);

        remaining.Remove(ResourceStrings.Lookup(16745));
        remaining.Remove(ResourceStrings.Lookup(16735));

        this.ApplyDescriptors(result, remaining, key != a.Content.Key);

        return result;
    }
}

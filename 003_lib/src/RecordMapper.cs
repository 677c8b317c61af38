using System;
using System.Collections.Generic;
using System.Linq;

abstract class RecordMapper : CommandWithHelp
{
    protected override CommandGroup2 Catalog => new RootCommand();

    protected HelpOption PrimaryDescriptor => new HelpOption(ResourceStrings.Lookup(24868), ResourceStrings.Lookup(24871));

    protected HelpOption SecondaryDescriptor => new HelpOption(ResourceStrings.Lookup(24956), ResourceStrings.Lookup(24948))
    {
        Choices = new Dictionary<string, string>
        {
            { ResourceStrings.Lookup(25018), new FieldColumnMap().KeyList },
            { Category[ItemKey.Primary], new PrimaryRecordMap().KeyList },
            { Category[ItemKey.Secondary], new SecondaryRecordMap().KeyList },
            { Category[ItemKey.Tertiary], new TertiaryRecordMap().KeyList },
            { Category[ItemKey.Target], new ItemColumns().KeyList },
            { Category[ItemKey.Entry], new DetailColumns().KeyList }
        },
        Visible = false,
        Note = string.Concat(ResourceStrings.Lookup(25009), string.Format(ResourceStrings.Lookup(25209), 2147483), ResourceStrings.Lookup(25153))
    };

    protected KindNameRegistry FormatKind = KindNameRegistry.Instance;
    protected EncodingOption ItemKind = EncodingOption.Instance;
    protected ScopeOption TargetKind = ScopeOption.Instance;
    protected KindOption2 Category = KindOption2.Instance;

    protected bool TryFilterByName(string name, UserProfile[] profiles, out UserProfile[] matches)
    {
        matches = ResourceStrings.Lookup(25378) == name ? profiles : profiles.Where(x => x.DisplayName == name).ToArray();
        if (CollectionExtensions.IsNullOrEmpty(matches))
        {
            if (ResourceStrings.Lookup(25378) == name)
                Console.WriteLine(ResourceStrings.Lookup(25372));
            else
                throw new ArgumentException(ResourceStrings.Lookup(25941) + name + ResourceStrings.Lookup(26043));
            return false;
        }
        return true;
    }

    protected void ApplyDescriptors(UserProfile profile, Dictionary<string, string> values, bool strict = false)
    {
        ItemData content = profile.Content;
        switch (content.Key)
        {
            case ItemKey.Primary:
                Apply<PrimaryRecord>(profile, (PrimaryRecord)content, new PrimaryRecordMap(), values, strict);
                return;
            case ItemKey.Secondary:
                Apply<SecondaryRecord>(profile, (SecondaryRecord)content, new SecondaryRecordMap(), values, strict);
                return;
            case ItemKey.Tertiary:
                Apply<TertiaryRecord>(profile, (TertiaryRecord)content, new TertiaryRecordMap(), values, strict);
                return;
            case ItemKey.Target:
                Apply<ItemTarget>(profile, (ItemTarget)content, new ItemColumns(), values, strict);
                return;
            case ItemKey.Entry:
                Apply<EntryTarget>(profile, (EntryTarget)content, new DetailColumns(), values, strict);
                return;
            default:
                throw new Exception(ResourceStrings.Lookup(26030));
        }
    }

    private void Apply<T>(UserProfile profile, T record, ValidatedMapping<T> mapping, Dictionary<string, string> values, bool strict)
    {
        var fieldMap = new FieldColumnMap();
        BindingParser.ValidateKeys(values, fieldMap.Bindings.Select(x => x.Key).Concat(mapping.Bindings.Select(x => x.Key)));
        CollectionExtensions.ForEach(fieldMap.BindFromDictionary(values), x => x.Setter(profile, x.Value));
        CollectionExtensions.ForEach(mapping.BindFromDictionary(values), x => x.Setter(record, x.Value));
        if (strict)
            mapping.ValidateRequired(record, profile.IsEnabled);
    }

    protected RecordMapper() { }
}

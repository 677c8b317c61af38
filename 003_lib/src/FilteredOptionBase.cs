using System;
using System.Linq;
using System.Collections.Generic;

abstract class FilteredOptionBase : CommandWithHelp
{
    public override bool RequiresArguments { get { return true; } }
    protected virtual bool IsStrict { get { return false; } }
    public override ushort ArgumentCount { get { return 3; } }

    public override string Name { get { return ResourceStrings.Lookup(13848); } }
    protected override string Description { get { return ResourceStrings.Lookup(13841); } }
    protected override HelpOption[] Options { get { return new HelpOption[] {new HelpOption(ResourceStrings.Lookup(13824), (IsStrict ? ResourceStrings.Lookup(13977) : ResourceStrings.Lookup(13916)))}; } }

    protected AddressRule[] ResolveFilteredItems(string[] args, AddressRule[] existing)
    {
        if (ResourceStrings.Lookup(14029) == args[2]) return new AddressRule[0];

        var items = StringExtensions.SplitOnComma(args[2]).Select(item => new AddressRule(item, (string)null)).ToArray();

        if (items.Any(item => !item.IsValid(IsStrict))) throw new FormatException(ResourceStrings.Lookup(16248));

        var seen = new HashSet<string>(items.Select(item => item.DisplayTarget), StringComparer.OrdinalIgnoreCase);

        return existing.Where(item => !seen.Contains(item.DisplayTarget)).ToArray();
    }
}

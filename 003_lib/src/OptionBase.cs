using System;
using System.Linq;

abstract class OptionBase : CommandWithHelp
{
    public override bool RequiresArguments { get { return true; } }
    protected virtual bool IsStrict { get { return false; } }
    public override ushort ArgumentCount { get { return 3; } }

    public override string Name { get { return ResourceStrings.Lookup(12826); } }
    protected override string Description { get { return ResourceStrings.Lookup(12972); } }
    protected override HelpOption[] Options { get { return new HelpOption[] {new HelpOption(ResourceStrings.Lookup(12956), (IsStrict ? ResourceStrings.Lookup(13019) : ResourceStrings.Lookup(12948))), new HelpOption(ResourceStrings.Lookup(13068), ResourceStrings.Lookup(13060)) { Required = false }}; } }

    protected AddressRule[] ResolveItems(string[] args, AddressRule[] existing)
    {
        var extra = args.Length > 3 ? args[3] : string.Empty;
        var items = StringExtensions.SplitOnComma(args[2]).Select(item => new AddressRule(item, extra)).ToArray();

        if (items.Any(item => !item.IsValid(IsStrict))) throw new FormatException(ResourceStrings.Lookup(13149));

        return existing.Concat(items).ToArray();
    }
}

#pragma warning disable CA1812
using System.Collections.Generic;

internal abstract class DictionaryCommandBase : SettingCommandBase
{
    protected abstract Dictionary<string, string> Lookup
    {
        get;
    }

    public override string Name
    {
        get
        {
            return ResourceStrings.Lookup(28626);
        }
    }

    private string UpperGroupName
    {
        get
        {
            return Group.Name.ToUpperInvariant();
        }
    }

    protected override string Description
    {
        get
        {
            return ResourceStrings.Lookup(28723) + UpperGroupName + ResourceStrings.Lookup(28712);
        }
    }

    protected override HelpOption[] Options
    {
        get
        {
            return new[]
            {
                new HelpOption(ResourceStrings.Lookup(28701), UpperGroupName + ResourceStrings.Lookup(28689))
                {
                    Choices = Lookup
                }
            };
        }
    }
}

#pragma warning disable CA1812
using System;
using System.IO;

internal sealed class SaveCommand : ConvertCommandBase
{
    public override string Name
    {
        get
        {
            return ResourceStrings.Lookup(27133);
        }
    }

    protected override string Description
    {
        get
        {
            return ResourceStrings.Lookup(27124);
        }
    }

    protected override HelpOption[] Options
    {
        get
        {
            return new[]
            {
                DefaultOption, new HelpOption(ResourceStrings.Lookup(27091), ResourceStrings.Lookup(27080))
                {
                    Note = ResourceStrings.Lookup(27158)
                }
            };
        }
    }

    protected override Action<TextPayload> CreateAction(string[] arguments)
    {
        return Save;

        void Save(TextPayload payload)
        {
            File.WriteAllText(arguments[3], payload.Text);
        }
    }
}

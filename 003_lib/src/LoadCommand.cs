#pragma warning disable CA1812
using System;
using System.IO;

internal sealed class LoadCommand : ValueCommandBase
{
    public override string Name
    {
        get
        {
            return ResourceStrings.Lookup(26921);
        }
    }

    protected override string Description
    {
        get
        {
            return ResourceStrings.Lookup(26912);
        }
    }

    protected override HelpOption[] Options
    {
        get
        {
            return new[]
            {
                DefaultOption, new HelpOption(ResourceStrings.Lookup(27001), ResourceStrings.Lookup(26998))
                {
                    DefaultValue = ResourceStrings.Lookup(27069)
                }
            };
        }
    }

    protected override Action<TextPayload> CreateAction(string[] arguments)
    {
        var content = File.ReadAllText(arguments[3]);

        new HostInfo(content).ValidateAll();

        return Load;

        void Load(TextPayload payload)
        {
            payload.Text = content;
        }
    }
}

#pragma warning disable CA1812
using System;

internal sealed class ReplaceCommand : ValueCommandBase
{
    public override string Name
    {
        get
        {
            return ResourceStrings.Lookup(26498);
        }
    }

    protected override string Description
    {
        get
        {
            return ResourceStrings.Lookup(27429);
        }
    }

    protected override HelpOption[] Options
    {
        get
        {
            return new[]
            {
                DefaultOption,
                new HelpOption(ResourceStrings.Lookup(27466), ResourceStrings.Lookup(27647))
            };
        }
    }

    protected override Action<TextPayload> CreateAction(string[] arguments)
    {
        var value = arguments[3];
        HostInfo.a(value);

        return Replace;

        void Replace(TextPayload payload)
        {
            payload.Text = new HostInfo(payload.Text).d(value);
        }
    }
}

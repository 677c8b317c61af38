#pragma warning disable CA1812
using System;

internal sealed class TruncateCommand : ValueCommandBase
{
    public override string Name
    {
        get
        {
            return ResourceStrings.Lookup(26692);
        }
    }

    protected override string Description
    {
        get
        {
            return ResourceStrings.Lookup(26691);
        }
    }

    protected override HelpOption[] Options
    {
        get
        {
            return new[]
            {
                DefaultOption, new HelpOption(ResourceStrings.Lookup(26790), ResourceStrings.Lookup(26781))
                {
                    Note = ResourceStrings.Lookup(26848)
                }
            };
        }
    }

    protected override Action<TextPayload> CreateAction(string[] arguments)
    {
        var length = TextEditor.ParsePositiveInt(arguments[3]);

        return Truncate;

        void Truncate(TextPayload payload)
        {
            payload.Text = new HostInfo(payload.Text).f(length);
        }
    }
}

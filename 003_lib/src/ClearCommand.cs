#pragma warning disable CA1812
using System;

internal sealed class ClearCommand : ValueCommandBase
{
    public override string Name
    {
        get
        {
            return ResourceStrings.Lookup(27214);
        }
    }

    protected override string Description
    {
        get
        {
            return ResourceStrings.Lookup(27204);
        }
    }

    protected override HelpOption[] Options
    {
        get
        {
            return new[]
            {
                DefaultOption
            };
        }
    }

    protected override Action<TextPayload> CreateAction(string[] arguments)
    {
        return Clear;

        void Clear(TextPayload payload)
        {
            payload.Text = "";
        }
    }
}

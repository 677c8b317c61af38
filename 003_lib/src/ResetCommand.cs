#pragma warning disable CA1812
using System;

internal sealed class ResetCommand : ValueCommandBase
{
    public override string Name
    {
        get
        {
            return ResourceStrings.Lookup(27304);
        }
    }

    protected override string Description
    {
        get
        {
            return ResourceStrings.Lookup(27302);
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
        return Reset;

        void Reset(TextPayload payload)
        {
            payload.Text = new TextPayload().Text;
        }
    }
}

#pragma warning disable CA1812
using System;

internal sealed class ShowCommand : ConvertCommandBase
{
    public override string Name
    {
        get
        {
            return ResourceStrings.Lookup(28925);
        }
    }

    protected override string Description
    {
        get
        {
            return ResourceStrings.Lookup(28867);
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
        return Show;

        void Show(TextPayload payload)
        {
            Console.WriteLine(new HostInfo(payload.Text).ToNumberedText());
        }
    }
}

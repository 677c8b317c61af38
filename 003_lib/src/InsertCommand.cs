#pragma warning disable CA1812
using System;

internal sealed class InsertCommand : ValueCommandBase
{
    public override string Name
    {
        get
        {
            return ResourceStrings.Lookup(26501);
        }
    }

    protected override string Description
    {
        get
        {
            return ResourceStrings.Lookup(26622);
        }
    }

    protected override HelpOption[] Options
    {
        get
        {
            return new[]
            {
                DefaultOption, new HelpOption(ResourceStrings.Lookup(26594), ResourceStrings.Lookup(26585)), new HelpOption(ResourceStrings.Lookup(26652), ResourceStrings.Lookup(26649))
                {
                    Note = ResourceStrings.Lookup(26745)
                }
            };
        }
    }

    protected override Action<TextPayload> CreateAction(string[] arguments)
    {
        var index = TextEditor.ParsePositiveInt(arguments[3]);

        var text = arguments[4];
        HostInfo.a(text);

        return Insert;

        void Insert(TextPayload payload)
        {
            payload.Text = new HostInfo(payload.Text).e(index, text);
        }
    }
}

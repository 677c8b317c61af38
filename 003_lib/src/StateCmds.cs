using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class StateMachineCommand : StateCommandBase
{
    public override bool RunsAsync => true;

    public override ushort Priority => 3;

    public override string Title => ResourceStrings.Lookup(32498);

    protected override string Hint => ResourceStrings.Lookup(32454);

    protected override HelpOption[] Options => new[]
                                               {
                                                   new HelpOption(ResourceStrings.Lookup(32551), ResourceStrings.Lookup(32546))
                                               };

    public override void Execute(string[] args)
    {
        new SourceQuery
            {
                OnLoaded = (sender, e) =>
                {
                    string key = args[2];

                    if (key != ResourceStrings.Lookup(32549) && !e.Items.Any(item => item.Key == key))
                    {
                        throw new ArgumentException(string.Concat(ResourceStrings.Lookup(17372), key, ResourceStrings.Lookup(17353)));
                    }

                    EventHub.Publish(e.Items.Where(item => ResourceStrings.Lookup(17453) != key && item.Key != key).ToArray(), null);
                }
            }.Run();
    }
}

internal sealed class HandlerCommand : RecordImporter<SourceItem>
{
    public override bool RequiresArguments => true;

    protected override CommandGroup2 Converter => new ItemGroup();

    public override void Execute(string[] args)
    {
        if (!TryParseArguments(args, out FileFormat format, out string path))
        {
            return;
        }

        new SourceQuery
            {
                OnLoaded = (sender, e) => EventHub.Publish(ReadFile(path, format), null)
            }.Run();
    }

    protected override SourceItem CreateRecord(Dictionary<string, object> values) => SourceItem.FromDictionary(values);
}

internal sealed class DispatchCommand : RecordExporter<SourceItem>
{
    protected override CommandGroup2 Converter => new ItemGroup();

    public override void Execute(string[] args)
    {
        if (!TryParseArguments(args, out FileFormat format, out string path))
        {
            return;
        }

        new SourceQuery
            {
                Prefetch = false,
                OnLoaded = (sender, e) => WriteFile(path, format, e.Items)
            }.Run();
    }

    protected override Dictionary<string, object> CreateRecordMap(SourceItem item) => item.ToDictionary();
}

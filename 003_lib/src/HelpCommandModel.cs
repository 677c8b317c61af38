using System;

sealed class DefaultPluginSet : CommandGroup2
{
    public override string Name => ResourceStrings.Lookup(24592);

    public override Command[] Commands => new Command[]
    {
        new ReportPlugin(),
        new ConnectCommand(),
        new NoticePlugin()
    };

    public DefaultPluginSet() : base() { }
}

abstract class FetchingPlugin : CommandWithHelp
{
    protected override CommandGroup2 Catalog => new DefaultPluginSet();

    protected override string Description => null;

    protected override HelpOption[] Options => null;

    protected Descriptor FetchLatest()
    {
        Delay.Pause(10000);
        return CompletionGate.WaitForEvent<DescriptorEventArgs>(
            handler => EventHub.DescriptorReceived += handler,
            handler => EventHub.DescriptorReceived -= handler,
            EventHub.RequestDescriptor,
            120000,
            null).Descriptor;
    }
}

sealed class ReportPlugin : FetchingPlugin
{
    public override ushort ArgumentCount => 2;

    public override string Name => ResourceStrings.Lookup(24596);

    public override void Execute(string[] input)
    {
        Console.WriteLine(FetchLatest().Description);
    }
}

sealed class NoticePlugin : FetchingPlugin
{
    public override ushort ArgumentCount => 2;

    public override string Name => ResourceStrings.Lookup(24718);

    public override void Execute(string[] input)
    {
        Console.WriteLine(ResourceStrings.Lookup(24710));
    }
}

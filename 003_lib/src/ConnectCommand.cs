using System;

using rdpguard.lib;


internal sealed class ConnectCommand : FetchingPlugin
{
    public override ushort ArgumentCount { get => 5; }

    public override string Name { get => ResourceStrings.Lookup(24696); }

    protected override string Description { get => ResourceStrings.Lookup(26457); }

    protected override HelpOption[] Options { get => new HelpOption[] { new HelpOption(ResourceStrings.Lookup(26432), ResourceStrings.Lookup(26557)), new HelpOption(ResourceStrings.Lookup(26551), ResourceStrings.Lookup(26541)), new HelpOption(ResourceStrings.Lookup(26520), ResourceStrings.Lookup(26512)) }; }

    public override void Execute(string[] a)
    {
        Descriptor descriptor = new Descriptor()
        {
            Identifier = a[2],
            Category = a[3],
            Title = a[4],
            Description = this.FetchLatest().Description
        };

        using(CompletionGate gate = new CompletionGate(null))
        {
            EventHandler<TextEventArgs> onStarted = (sender, e) => gate.RunGuarded(() => Console.WriteLine(e.Text), false);

            EventHandler<FlagEventArgs> onFailed = (sender, e) => gate.RunGuarded(() =>
                {
                    if(!e.Flag)
                        throw new InvalidOperationException(ResourceStrings.Lookup(24664));

                    Console.WriteLine(ResourceStrings.Lookup(24761));
                }, true);

            EventHub.SessionStarted += onStarted;
            EventHub.SessionFailed += onFailed;

            try
            {
                EventHub.Connect(descriptor);
                gate.Wait(120000);
            }
            finally
            {
                EventHub.SessionStarted -= onStarted;
                EventHub.SessionFailed -= onFailed;
            }
        }
    }
}

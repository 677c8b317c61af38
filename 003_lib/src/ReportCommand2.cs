using System;
using System.Collections.Generic;

using rdpguard.lib;


internal sealed class ReportCommand2 : RecordMapper
{
    protected override HelpOption[] Options => new HelpOption[] { base.PrimaryDescriptor };

    public override ushort ArgumentCount => 3;

    public override string Name => ResourceStrings.Lookup(25431);

    protected override string Description => ResourceStrings.Lookup(21415);

    public override void Execute(string[] a)
    {
        Delay.Pause(10000);

        using(CompletionGate gate = new CompletionGate(null))
        {
            Action<int> onProgress = code => gate.RunGuarded(() =>
                {
                    if(code == 2)
                        ConsoleWriter.WriteWarning(ResourceStrings.Lookup(25534));
                    else if(code == 3)
                        ConsoleWriter.WriteWarning(ResourceStrings.Lookup(25671));
                }, true);

            EventHub.ProgressChanged += onProgress;

            try
            {
                EventHub.Refresh();
                gate.Wait(30000);
            }
            finally
            {
                EventHub.ProgressChanged -= onProgress;
            }

            new ProgressNotifier()
            {
                ShouldPrepare = false,
                Succeeded = (sender, e) =>
                {
                    UserProfile[] matches;

                    if(!this.TryFilterByName(a[2], e.Profiles, out matches))
                        return;

                    CollectionExtensions.ForEach(matches, i => Console.WriteLine(this.Describe(i)));
                }
            }.RunAndWait();
        }
    }

    private string Describe(UserProfile a)
    {
        Dictionary<string, object> values = a.ToDictionary(false);
        TextPayload text = a.ActiveProvider.Payload as TextPayload;

        if(text != null)
            ((Dictionary<string, object>)((Dictionary<string, object>)values[ResourceStrings.Lookup(21546)])[ResourceStrings.Lookup(21534)])[ResourceStrings.Lookup(21733)] = string.Format(ResourceStrings.Lookup(21719), new HostInfo(text.Text).Name);

        return DictionaryFormatter.ToDebugString<object>(values, 0, false, ResourceStrings.Lookup(21705), null, false);
    }
}

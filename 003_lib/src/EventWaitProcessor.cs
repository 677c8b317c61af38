using System;
using System.Collections.Generic;

internal sealed class EventWaitProcessor : KeyedCommand<ServiceCommand>
{
    protected override void ApplyEntries(ServiceCommand[] items, Dictionary<string, string> values)
    {
        // The ten-second pause comes before any option is changed or saved.
        Delay.Pause(10000);

        foreach (var item in items)
        {
            if (values.ContainsKey(item.Name))
            {
                item.ApplyTo(AppConfig.Instance, values[item.Name]);
            }
        }

        AppConfig.Instance.SaveFile();

        // The after-run steps wait until the service signals completion or until 30 seconds have
        // passed.
        CompletionGate.WaitForEvent<EventArgs>(
            handler => EventHub.ConfigApplied += handler,
            handler => EventHub.ConfigApplied -= handler,
            EventHub.ApplyConfig,
            30000,
            null);

        // After-run steps run only for options that were given and applied above.
        foreach (var item in items)
        {
            if (values.ContainsKey(item.Name))
            {
                item.OnAfterRun();
            }
        }

        this.OnFinished();
    }

    protected void OnFinished()
    {
    }
}

using System;
using System.Collections.Generic;

// Engines that BlockMonitorService builds but whose classes are not in the source tree: ThresholdMonitor
// (slot 4), KeymapMonitorFactory (slot 6), ScopeMonitor (slot 12). What they watch cannot be worked
// out from the code that calls them, so each one, when its settings enable it, fails to start with a
// message naming it; the start's error line carries that message and the other engines start.

internal abstract class MissingMonitor : ActiveMonitorBase
{
    protected MissingMonitor(SettingsBase settings) : base(settings)
    {
    }

    protected virtual string MissingName => GetType().Name;

    protected override void Activate()
    {
        throw new NotSupportedException(MissingName + ": this engine is not part of the source tree");
    }
}

internal sealed class MissingEngine : MissingMonitor
{
    private readonly string name;

    public MissingEngine(SettingsBase settings, string name) : base(settings)
    {
        this.name = name;
    }

    protected override string DisplayName => name;

    protected override string MissingName => name;
}

internal static class KeymapMonitorFactory
{
    public static ActiveMonitorBase Create(KeymapSnapshot settings) => new MissingEngine(settings, nameof(KeymapMonitorFactory));
}

internal sealed class ThresholdMonitor : MissingMonitor
{
    public EventHandler<PayloadEnvelope> Detected;

    public ThresholdMonitor(ClientSettings settings) : base(settings)
    {
    }
}

internal sealed class ScopeMonitor : MissingMonitor
{
    public ScopeMonitor(StringSetting settings) : base(settings)
    {
    }
}

/// <summary>
/// Plugin engines. The plugin loader is not in the source tree and no plugin is installed here, so
/// the list is empty.
/// </summary>
internal static class EngineLoader
{
    public static IEnumerable<rdpguard_plugin_api.IExternalEngine> Engines => new rdpguard_plugin_api.IExternalEngine[0];
}

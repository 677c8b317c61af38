using System;
using System.Collections.Generic;
using System.Linq;

namespace Configuration
{
    /// <summary>
    /// Names shown for the log sources of the per-protocol pages (PIpPage): TargetNames for the
    /// RDP page, ProtocolNames for the second protocol page, ActionNames for the third.
    /// </summary>
    internal sealed class TargetNames : DatePicker<LogSeverity>
    {
        public static TargetNames Instance { get; } = new TargetNames();

        private TargetNames() : base(NameMap.Of(LogSeverity.Debug, LogSeverity.Info, LogSeverity.Notice, LogSeverity.Warning), LogSeverity.Unknown, null) { }
    }

    internal sealed class ProtocolNames : DatePicker<LogSeverity>
    {
        public static ProtocolNames Instance { get; } = new ProtocolNames();

        private ProtocolNames() : base(NameMap.Of(LogSeverity.Debug, LogSeverity.Info, LogSeverity.Notice, LogSeverity.Warning), LogSeverity.Unknown, null) { }
    }

    internal sealed class ActionNames : DatePicker<LogSeverity>
    {
        public static ActionNames Instance { get; } = new ActionNames();

        private ActionNames() : base(NameMap.Of(Enum.GetValues(typeof(LogSeverity)).Cast<LogSeverity>().Where(v => v != LogSeverity.Unknown).ToArray()), LogSeverity.Unknown, null) { }
    }

    /// <summary>
    /// Names of the folder kinds of SettingsWindow.
    /// </summary>
    internal sealed class ModeNames : DatePicker<SessionEvent>
    {
        public static ModeNames Instance { get; } = new ModeNames();

        private ModeNames() : base(NameMap.Of(Enum.GetValues(typeof(SessionEvent)).Cast<SessionEvent>().Where(v => v != SessionEvent.Unknown).ToArray()), SessionEvent.Unknown, null) { }
    }

    /// <summary>
    /// Names of the block-list categories. Defaults are the categories of ordinary blocks.
    /// </summary>
    internal sealed class ProtocolNames2 : DatePicker<ServiceStatus>
    {
        public static ProtocolNames2 Instance { get; } = new ProtocolNames2();

        public static readonly ServiceStatus[] Defaults = { ServiceStatus.Stopped, ServiceStatus.Running };

        private ProtocolNames2() : base(NameMap.Of(Enum.GetValues(typeof(ServiceStatus)).Cast<ServiceStatus>().Where(v => v != ServiceStatus.Unknown).ToArray()), ServiceStatus.Unknown, null) { }
    }

    internal static class NameMap
    {
        public static Dictionary<T, string> Of<T>(params T[] keys) => keys.ToDictionary(k => k, k => k.ToString());
    }
}

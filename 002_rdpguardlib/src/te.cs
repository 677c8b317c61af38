using System;
using System.Collections.Generic;

/// <summary>
/// Singleton map from each ReasonCode to its display text; the private constructor leaves Instance
/// as the only way to get one.
/// </summary>
sealed class ReasonTextCatalog : StrictLookup<ReasonCode>
{
    public static ReasonTextCatalog Instance { get { return instance.Value; } }
    /// <summary>
    /// Lazy is thread-safe by default, so the table and its strings are built once, on the first
    /// read of Instance.
    /// </summary>
    private static readonly Lazy<ReasonTextCatalog> instance = new Lazy<ReasonTextCatalog>(() => new ReasonTextCatalog());
    /// <summary>
    /// ReasonCode.f goes to the base as its own argument and has no entry in the table.
    /// </summary>
    private ReasonTextCatalog() : base(new Dictionary<ReasonCode, string>
    {
        { ReasonCode.a, StringTable.bj(18701) },
        { ReasonCode.b, StringTable.bj(18725) },
        { ReasonCode.c, StringTable.bj(18735) },
        { ReasonCode.d, StringTable.bj(18856) },
        { ReasonCode.e, StringTable.bj(18884) }
    }, ReasonCode.f, null)
    {
    }
}

sealed class StatusTextCatalog : StrictLookup<StatusCode2>
{
    public static StatusTextCatalog Instance { get { return instance.Value; } }
    private static readonly Lazy<StatusTextCatalog> instance = new Lazy<StatusTextCatalog>(() => new StatusTextCatalog());
    /// <summary>
    /// Same layout; StatusCode2.h is passed apart from the seven entries.
    /// </summary>
    private StatusTextCatalog() : base(new Dictionary<StatusCode2, string>
    {
        { StatusCode2.a, StringTable.bj(18918) },
        { StatusCode2.b, StringTable.bj(13946) },
        { StatusCode2.c, StringTable.bj(13982) },
        { StatusCode2.d, StringTable.bj(13954) },
        { StatusCode2.e, StringTable.bj(14006) },
        { StatusCode2.f, StringTable.bj(13573) },
        { StatusCode2.g, StringTable.bj(13721) }
    }, StatusCode2.h, null)
    {
    }
}

sealed class ModeTextCatalog : StrictLookup<OptionKind>
{
    public static ModeTextCatalog Instance { get { return instance.Value; } }
    private static readonly Lazy<ModeTextCatalog> instance = new Lazy<ModeTextCatalog>(() => new ModeTextCatalog());
    private ModeTextCatalog() : base(new Dictionary<OptionKind, string>
    {
        { OptionKind.a, StringTable.bj(13597) },
        { OptionKind.b, StringTable.bj(13618) }
    }, OptionKind.c, null)
    {
    }
}

sealed class StateLabels : StrictLookup<LayoutMode>
{
    public static StateLabels Instance { get { return instance.Value; } }
    private static readonly Lazy<StateLabels> instance = new Lazy<StateLabels>(() => new StateLabels());
    private StateLabels() : base(new Dictionary<LayoutMode, string>
    {
        { LayoutMode.First2, StringTable.bj(13669) },
        { LayoutMode.Second, StringTable.bj(15038) },
        { LayoutMode.Third, StringTable.bj(15096) },
        { LayoutMode.Fourth, StringTable.bj(15084) },
        { LayoutMode.Fifth, StringTable.bj(14720) },
        { LayoutMode.Sixth, StringTable.bj(14771) },
        { LayoutMode.Seventh, StringTable.bj(14760) }
    }, LayoutMode.h, null)
    {
    }
}

using System;
using System.Collections.Generic;

sealed class ProtocolTextCatalog : StrictLookup<ProfileClass>
{
    public static ProtocolTextCatalog Instance { get { return instance.Value; } }
    private static readonly Lazy<ProtocolTextCatalog> instance = new Lazy<ProtocolTextCatalog>(() => new ProtocolTextCatalog());
    /// <summary>
    /// As in the other catalogs, ProfileClass.j is passed to the base separately and has no entry
    /// among the nine mapped classes.
    /// </summary>
    private ProtocolTextCatalog() : base(new Dictionary<ProfileClass, string>
    {
        { ProfileClass.a, StringTable.bj(12421) },
        { ProfileClass.b, StringTable.bj(12505) },
        { ProfileClass.c, StringTable.bj(12563) },
        { ProfileClass.d, StringTable.bj(12607) },
        { ProfileClass.e, StringTable.bj(12579) },
        { ProfileClass.f, StringTable.bj(12630) },
        { ProfileClass.g, StringTable.bj(12609) },
        { ProfileClass.h, StringTable.bj(15018) },
        { ProfileClass.i, StringTable.bj(15070) }
    }, ProfileClass.j, null)
    {
    }
}

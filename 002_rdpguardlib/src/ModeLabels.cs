/*
 * Exposes one lazily created, shared lookup from ModeKind values to the display text that Describe
 * uses. Advanced and Simple have entries, and Unknown is passed to the base lookup.
 */
using System;
using System.Collections.Generic;

internal sealed class ModeLabels : StrictLookup<ModeKind>
{
    private static readonly Lazy<ModeLabels> instance = new Lazy<ModeLabels>(() => new ModeLabels());

    public static ModeLabels Instance
    {
        get { return instance.Value; }
    }

    private ModeLabels() : base(new Dictionary<ModeKind, string>
    {
        { ModeKind.Advanced, StringTable.Get(18495) },
        { ModeKind.Simple, StringTable.Get(18502) }
    }, ModeKind.Unknown, null)
    {
    }
}

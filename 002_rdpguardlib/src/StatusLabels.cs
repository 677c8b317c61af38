/*
 * Exposes one lazily created, shared lookup from the integers 0, 1 and 2 to display text. The
 * value -1 is passed to the base lookup with the table.
 */
using System;
using System.Collections.Generic;

internal sealed class StatusLabels : StrictLookup<int>
{
    private static readonly Lazy<StatusLabels> instance = new Lazy<StatusLabels>(() => new StatusLabels());

    public static StatusLabels Instance
    {
        get { return instance.Value; }
    }

    private StatusLabels() : base(new Dictionary<int, string>
    {
        { 0, StringTable.Get(13709) },
        { 1, StringTable.Get(13705) },
        { 2, StringTable.Get(15042) }
    }, -1, null)
    {
    }
}

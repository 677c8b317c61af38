/*
 * Exposes one lazily created, shared lookup from Tristate values to display text. Only Neutral and
 * Positive have entries, and Negative is passed to the base lookup with the table.
 */
using System;
using System.Collections.Generic;

internal sealed class KindLabels : StrictLookup<Tristate>
{
    private static readonly Lazy<KindLabels> instance = new Lazy<KindLabels>(() => new KindLabels());

    public static KindLabels Instance
    {
        get { return instance.Value; }
    }

    private KindLabels() : base(new Dictionary<Tristate, string>
    {
        { Tristate.Neutral, StringTable.Get(18546) },
        { Tristate.Positive, StringTable.Get(18671) }
    }, Tristate.Negative, null)
    {
    }
}

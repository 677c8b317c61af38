/*
 * Holds one shared, read-only map from each ItemState value to text taken from StringTable, built
 * on first use.
 */
using System;
using System.Collections.Generic;

internal sealed class TransferModeOptions : StrictLookup<ItemState>
{
	private static readonly Lazy<TransferModeOptions> lazy = new Lazy<TransferModeOptions>(() => new TransferModeOptions());
	internal static TransferModeOptions Instance => TransferModeOptions.lazy.Value;

	private TransferModeOptions() : base(new Dictionary<ItemState, string>
	{
		{ItemState.Value0, StringTable.Get(9822)},
		{ItemState.Value1, StringTable.Get(9804)}
	}, ItemState.Unknown, null){}
}

using System.Collections.Generic;

sealed class LookupApplier : BinderBase<BindableItem>
{
    protected override void ApplyLookupValues(BindableItem[] items, Dictionary<string, string> values)
    {
        BindableItem[] _items;
        int i;
        BindableItem eg;
        // BindingSetup.a runs once, before any item is visited.
        BindingSetup.a();
        _items = items;
        i = 0;
        while (i < _items.Length) {
            eg = _items[i];
            // Items whose key, read through KeyedItemSource, has no entry in values are skipped
            // and left unchanged.
            if (values.ContainsKey(((KeyedItemSource)eg).b))
                eg.l(BindingTarget, values[((KeyedItemSource)eg).b]);
            i++;
        }
        // These calls run once, after all matching items have been applied.
        BindingTarget.e();
        BindingFinalizer.ae();
        this.OnValuesApplied();
    }
    /// <summary>
    /// Empty hook, called last in ApplyLookupValues.
    /// </summary>
    protected void OnValuesApplied()
    {
    }
}

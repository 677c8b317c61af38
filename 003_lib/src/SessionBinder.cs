using System.Collections.Generic;

internal sealed class SessionBinder : ItemHandler<DictionaryItem>
{
    protected override void Bind(DictionaryItem[] items, Dictionary<string, string> values)
    {
        new DataRunner
        {
            // The loop reruns on every reported change, applying values against that change's
            // target.
            acq = (object sender, ChangeArgs e) =>
            {
                for (int i = 0; i < items.Length; i++)
                {
                    DictionaryItem item = items[i];
                    if (!values.ContainsKey(((INamedItem)item).b)) continue;
                    item.l(e.a, values[((INamedItem)item).b]);
                }
                // Notified once per change, after every matching item has been written.
                Hub.m(e.a);
            }
        }.b();
    }
}

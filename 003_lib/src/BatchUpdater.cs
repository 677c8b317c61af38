using System.Collections.Generic;

internal sealed class BatchUpdater : it<ix>
{
    protected override void Process(ix[] items, Dictionary<string, string> replacements)
    {
        ja.a(10000);

        for (var i = 0; i < items.Length; i++)
        {
            var item = items[i];
            if (replacements.ContainsKey(((gz)item).b))
            {
                item.m(global::c.l, replacements[((gz)item).b]);
            }
        }

        global::c.l.ao();
        jm.al();

        for (var i = 0; i < items.Length; i++)
        {
            var item = items[i];
            if (replacements.ContainsKey(((gz)item).b))
            {
                item.x();
            }
        }

        this.Finish();
    }

    protected void Finish()
    {
    }
}

using System;
using System.Collections.Generic;

internal sealed class ItemUpdater : it<iu>
{
    protected override void Process(iu[] items, Dictionary<string, string> replacements)
    {
        var state = new UpdateState();
        state.Items = items;
        state.Replacements = replacements;
        new jd(){akm = new EventHandler<oc>(state.ApplyReplacements)}.ad();
    }

    private sealed class UpdateState
    {
        public iu[] Items;

        public Dictionary<string, string> Replacements;

        public UpdateState()
        {
        }

        internal void ApplyReplacements(object sender, oc args)
        {
            var items = Items;
            for (var i = 0; i < items.Length; i++)
            {
                var item = items[i];
                if (Replacements.ContainsKey(((gz)item).b))
                {
                    item.m(args.a, Replacements[((gz)item).b]);
                }
            }

            jm.p(args.a);
        }
    }
}

using System;
using System.Collections.Generic;

internal sealed class Localizer : TranslatorBase<LocalizedItem>
{
    protected override void Localize(LocalizedItem[] items, System.Collections.Generic.Dictionary<string, string> strings)
    {
        Localizer.LocalizationContext context = new Localizer.LocalizationContext();
        context.Items = items;
        context.Strings = strings;
        new LocaleMonitor() { akl = new EventHandler<LocaleChangedArgs>(context.HandleUpdate) }.ad();
    }

    public Localizer()
    {
    }

    private sealed class LocalizationContext
    {
        public LocalizedItem[] Items;

        public Dictionary<string, string> Strings;

        public LocalizationContext()
        {
        }

        internal void HandleUpdate(object sender, LocaleChangedArgs args)
        {
            LocalizedItem[] items = Items;
            for (int i = 0; i < items.Length; i++)
            {
                LocalizedItem item = items[i];
                if (this.Strings.ContainsKey(((ResourceKey)item).b))
                {
                    item.m(args.a, this.Strings[((ResourceKey)item).b]);
                }
            }
            Tracer.p(args.a);
        }
    }
}

internal sealed class Refresher : TranslatorBase<TextItem>
{
    protected override void Translate(TextItem[] items, System.Collections.Generic.Dictionary<string, string> strings)
    {
        ThreadUtil.a(10000);
        for (int i = 0; i < items.Length; i++)
        {
            TextItem item = items[i];
            if (strings.ContainsKey(((ResourceKey)item).b))
            {
                item.m(AppHost.l, strings[((ResourceKey)item).b]);
            }
        }
        AppHost.l.ao();
        Tracer.al();
        for (int i = 0; i < items.Length; i++)
        {
            TextItem item = items[i];
            if (strings.ContainsKey(((ResourceKey)item).b))
            {
                item.x();
            }
        }
        this.Finish();
    }

    protected void Finish()
    {
    }

    public Refresher()
    {
    }
}

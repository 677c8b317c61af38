using System;
using System.Linq;

internal sealed class DictionaryPrinter : ItemPrinterBase<DictionaryItem>
{
    public override ushort Order => 2;

    protected override void PrintItems(DictionaryItem[] items, string[] args)
    {
        new ItemRunner
        {
            Completed = (sender, e) => Console.WriteLine(Formatter2.Format<object>(
                items.ToDictionary<DictionaryItem, string, object>(
                    item => ((INamedItem)item).Name,
                    item => item.GetValue(e.Key)),
                0, true, Strings.Get(29115), null, false))
        }.Start();
    }
}

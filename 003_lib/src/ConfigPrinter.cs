using System;
using System.Linq;

//პარამეტრების მნიშვნელობების კონსოლში გამოტანა
internal sealed class ConfigPrinter : PrinterBase<Record>
{
	protected override void Print(Record[] items, string[] args)
	{
		// Duplicate record keys make ToDictionary throw, and every record must be a KeyedRecord.
		Console.WriteLine(Formatter.Format<object>(
			items.ToDictionary(r => ((KeyedRecord)r).Key, r => r.GetValue(Config.Instance)),
			0, true, Strings.Get(28024), null, false));
	}
}

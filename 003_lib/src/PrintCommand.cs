/*
 * Writes the collected results, joined by JoinLastResults, to the console with no trailing
 * newline. If the joined text is empty, it prints a looked-up message instead. The optional value
 * in args[2] is parsed during the argument check and again in Execute.
 */
#nullable disable
using System;

internal sealed class PrintCommand : BaseCommand {
    public override string Name => ResourceStrings.Lookup(21549);

    public override ushort ArgumentCount => 2;

    protected override string Description => ResourceStrings.Lookup(22015);

    protected override HelpOption[] Options => new HelpOption[1]{ this.DefaultOption };

    public override bool HasEnoughArguments(string[] a) {
        if (!base.HasEnoughArguments(a))
            return false;
        BaseCommand.ParseOptionalInt(a, 2, int.MaxValue);
        return true;
    }

    public override void Execute(string[] a) {
        int index = BaseCommand.ParseOptionalInt(a, 2, int.MaxValue);
        string str = BaseCommand.JoinLastResults(this.CollectResults(), index);
        Console.Write(str.Length != 0 ? str : ResourceStrings.Lookup(22075));
    }
}

/*
 * Writes the collected results, joined by JoinLastResults, to the file path in args[2] as UTF-8
 * text, then prints a confirmation message. A blank path throws ArgumentException during the
 * argument check, and the optional value at index 3 is parsed there and again in Execute.
 */
#nullable disable
using System;
using System.IO;
using System.Text;

internal sealed class ExportCommand3 : BaseCommand {
    public override string Name => ResourceStrings.Lookup(22055);

    public override ushort ArgumentCount => 3;

    protected override string Description => ResourceStrings.Lookup(23674);

    protected override HelpOption[] Options => new HelpOption[2]{ new HelpOption(ResourceStrings.Lookup(23628), ResourceStrings.Lookup(23625)), this.DefaultOption };

    public override bool HasEnoughArguments(string[] a) {
        if (!base.HasEnoughArguments(a))
            return false;
        if (string.IsNullOrWhiteSpace(a[2]))
            throw new ArgumentException(ResourceStrings.Lookup(23725));
        BaseCommand.ParseOptionalInt(a, 3, int.MaxValue);
        return true;
    }

    public override void Execute(string[] a) {
        int index = BaseCommand.ParseOptionalInt(a, 3, int.MaxValue);
        // File.WriteAllText replaces any existing file at this path.
        File.WriteAllText(a[2], BaseCommand.JoinLastResults(this.CollectResults(), index), Encoding.UTF8);
        Console.WriteLine(ResourceStrings.Lookup(23683));
    }
}

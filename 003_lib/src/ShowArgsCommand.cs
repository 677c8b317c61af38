using System;
using System.Linq;

internal sealed class ShowArgsCommand : RuleCommandBase {
    public override ushort Priority => 3;

    public override string Title => Localizer.Get(19735);

    protected override string Hint => Localizer.Get(20167);

    protected override CommandOption[] Choices =>
        new CommandOption[] { new CommandOption(Localizer.Get(20181), Localizer.Get(20117)) };

    public override void Execute(string[] args) {
        new ItemRequest {
            Verbose = false,
            Completed = (sender, e) => {
                Item[] items = Localizer.Get(20767) == args[2]
                    ? e.Items
                    : e.Items.Where(item => item.Name == args[2]).ToArray();
                if (CollectionHelper.IsNullOrEmpty(items)) {
                    Console.WriteLine(Localizer.Get(21431));
                    return;
                }
                CollectionHelper.ForEach(items, item =>
                    Console.WriteLine(Dumper.Dump<object>(item.ToProperties(), 0, true, Localizer.Get(20084), null, false)));
            }
        }.Send();
    }
}

using System;
using System.Linq;

internal sealed class DescribeIdsCommand : RuleCommandBase {
    public override ushort Priority => 7;

    public override string Title => Localizer.Get(20082);

    protected override string Hint => Localizer.Get(20438);

    protected override CommandOption[] Choices =>
        Actions.Select(action => new CommandOption(action.Name, action.Description)).ToArray();

    public override void Execute(string[] args) {
        Item item = new Item {
            Target = args[2],
            Port = ushort.Parse(args[3]),
            Mode = EnumNames.Map[args[4]],
            Argument = args[5],
            Extra = args[6]
        };
        new ItemRequest {
            Completed = (sender, e) => Finisher.Apply(e.Items.Concat(new Item[] { item }).ToArray()),
            Finished = (sender, e) => Console.WriteLine(item.Name ?? "")
        }.Send();
    }
}

using System.Collections.Generic;

internal sealed class EnumCommand : ItemCommandBase<Item> {
    protected override ResultParser Store => new ItemResultParser();

    public override void Execute(string[] args) {
        if (!TryParseArguments(args, out var filter, out var values)) {
            return;
        }
        new ItemRequest {
            Completed = (sender, e) => Finisher.Apply(BuildItems(values, filter))
        }.Send();
    }

    protected override Item BuildId(Dictionary<string, object> properties) {
        return Item.FromProperties(properties);
    }
}

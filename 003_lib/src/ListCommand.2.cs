using System.Collections.Generic;

internal sealed class ListCommand : ListCommandBase<Item> {
    protected override ResultParser Store => new ItemResultParser();

    public override void Execute(string[] args) {
        if (!TryParseArguments(args, out var filter, out var values)) {
            return;
        }
        new ItemRequest {
            Verbose = false,
            Completed = (sender, e) => PrintItems(values, filter, e.Items)
        }.Send();
    }

    protected override Dictionary<string, object> BuildProperties(Item item) {
        return item.ToProperties();
    }
}

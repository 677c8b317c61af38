using System.Linq;

internal sealed class DispatchCommand : RuleCommandBase {
    public override ushort Priority => 4;

    public override string Title => Localizer.Get(20032);

    protected override string Hint => Localizer.Get(19985);

    protected override CommandOption[] Choices =>
        new CommandOption[] {
            new CommandOption(Localizer.Get(20365), Localizer.Get(20325)),
            new CommandOption(Localizer.Get(20340), Localizer.Get(20299)),
        };

    public override void Execute(string[] args) {
        ItemAction<Item>[] actions = new ActionResolver().Resolve(args[3], true);
        new ItemRequest {
            Completed = (sender, e) => {
                Item item = e.Items.FirstOrDefault(candidate => candidate.Name == args[2]);
                if (item == null) {
                    ConsoleOutput.Error(string.Concat(Localizer.Get(20384), args[2], Localizer.Get(20334)));
                    return;
                }
                CollectionHelper.ForEach(actions, action => action.Method.Invoke(item, action.Arguments));
                Finisher.Apply(e.Items);
            }
        }.Send();
    }
}

using System.Linq;

internal sealed class FilterCommand : RuleCommandBase {
    public override ushort Priority => 3;

    public override string Title => Localizer.Get(20228);

    protected override string Hint => Localizer.Get(20251);

    protected override CommandOption[] Choices =>
        new CommandOption[] { new CommandOption(Localizer.Get(20730), Localizer.Get(20729)) };

    public override void Execute(string[] args) {
        new ItemRequest {
            Completed = (sender, e) =>
                Finisher.Apply(e.Items.Where(item => Localizer.Get(20654) != args[2] && item.Name != args[2]).ToArray())
        }.Send();
    }
}

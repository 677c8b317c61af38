using System.Linq;

internal sealed partial class ExportCommand : CommandWithHelp
{
  public int settingIndex = -1;
  public CommandGroup2 SharedRunner;

  public override bool RequiresArguments => true;
  public override ushort ArgumentCount => 3;
  protected override CommandGroup2 Runner => SharedRunner;
  public override string Name => ResourceStrings.Lookup(29017);

  protected override string Description => ResourceStrings.Lookup(29013);
  protected override HelpOption[] Options => new[]
  {
    new HelpOption(ResourceStrings.Lookup(29111), ResourceStrings.Lookup(29082))
  };

  public override void Execute(string[] args)
  {
    var options = Runner.Commands
      .Where(command => command is SettingCommandBase && Name != command.Name)
      .Select(command => (SettingCommandBase)command);
    var values = BindingParser.ParseOptions(args[2], options.Select(option => option.Name));

    new ApplyRunner
    {
      Succeeded = (sender, e) =>
      {
        var setting = e.Settings.FindPropertyById(settingIndex);
        foreach (var option in options)
        {
          if (values.ContainsKey(option.Name))
          {
            option.ApplyTo(setting, values[option.Name]);
          }
        }

        e.Settings.ApplyPropertyValue(setting);
        EventHub.SaveSettings(e.Settings);
      }
    }.RunAndWait();
  }
}

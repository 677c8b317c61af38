using System;
using System.Linq;

internal sealed partial class ListingCommand : Command
{
  public int settingIndex = -1;
  public CommandGroup2 SharedRunner;

  public override ushort ArgumentCount => 2;
  protected override CommandGroup2 Runner => SharedRunner;
  public override string Name => ResourceStrings.Lookup(29027);

  public override void Initialize()
  {
  }

  public override void Execute(string[] args)
  {
    new EventSubscriber { Succeeded = OnSettingsReady }.RunAndWait();
  }

  private void OnSettingsReady(object sender, SettingsEventArgs e)
  {
    var setting = e.Settings.FindPropertyById(settingIndex);
    System.Console.WriteLine(DictionaryFormatter.ToDebugString<object>(
      Runner.Commands
        .Where(IsOtherSetting)
        .Select(command => (SettingCommandBase)command)
        .ToDictionary(option => option.Name, option => (object)option.ResolveValue(setting)),
      0,
      true,
      ResourceStrings.Lookup(29023),
      null,
      false));
  }

  private bool IsOtherSetting(Command command)
  {
    return command is SettingCommandBase && Name != command.Name;
  }
}

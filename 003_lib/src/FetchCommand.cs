using System;

internal sealed partial class FetchCommand : RecordMapper
{
  public override string Name => ResourceStrings.Lookup(27267);
  public override ushort ArgumentCount => 3;
  public override bool RequiresArguments => true;

  protected override string Description => ResourceStrings.Lookup(27384);
  protected override HelpOption[] Options => new[]
  {
    new HelpOption(ResourceStrings.Lookup(27355), ResourceStrings.Lookup(27350))
    {
      Note = ResourceStrings.Lookup(27406),
      DefaultValue = ResourceStrings.Lookup(27463),
    }
  };

  public override bool HasEnoughArguments(string[] args)
  {
    System.Environment.ExitCode = 1;
    if (!base.HasEnoughArguments(args))
    {
      return false;
    }

    RootCommand.MatchesName(args[2]);
    return true;
  }

  public override void Execute(string[] args)
  {
    System.Environment.ExitCode = 1;

    RootCommand.MatchesName(args[2]);
    Delay.Pause(10000);
    var item = FetchItem(args[2], 120000);

    if (item.IsActive)
    {
      System.Console.WriteLine(ResourceStrings.Lookup(27653));
      System.Environment.ExitCode = 0;
      return;
    }

    ConsoleWriter.WriteWarning(ResourceStrings.Lookup(27751));
    if (item.Error != null)
    {
      System.Console.WriteLine(string.Format(ResourceStrings.Lookup(28326), (int)item.Error.Code));
      System.Console.WriteLine(ResourceStrings.Lookup(28310) + item.Error.FormattedMessage);
    }
  }
}

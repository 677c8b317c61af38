using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

internal sealed class StatusReportCommand : CommandWithHelp
{
  public override string Name => ResourceStrings.Lookup(27594);
  public override ushort ArgumentCount => 4;
  public override bool RequiresArguments => true;

  protected override CommandGroup2 Runner => new RootCommand();
  protected override string Description => ResourceStrings.Lookup(27695);
  protected override HelpOption[] Options => new[]
  {
    new HelpOption(ResourceStrings.Lookup(27791), ResourceStrings.Lookup(27782))
    {
      Choices = new Dictionary<string, string>
      {
        { ResourceStrings.Lookup(27876), ResourceStrings.Lookup(27874) },
        { ResourceStrings.Lookup(27845), ResourceStrings.Lookup(27840) },
      },
      Visible = false,
    },
    new HelpOption(ResourceStrings.Lookup(27923), ResourceStrings.Lookup(27913))
    {
      Note = ResourceStrings.Lookup(27988),
    },
  };

  public override bool HasEnoughArguments(string[] args)
  {
    if (!base.HasEnoughArguments(args))
    {
      return false;
    }

    CheckArguments(args[2], args[3]);
    return true;
  }

  private static void CheckArguments(string kind, string name)
  {
    if (string.Equals(kind, ResourceStrings.Lookup(28165), StringComparison.OrdinalIgnoreCase))
    {
      RootCommand.MatchesName(name);
      return;
    }

    if (!string.Equals(kind, ResourceStrings.Lookup(28160), StringComparison.OrdinalIgnoreCase))
    {
      throw new ArgumentException(ResourceStrings.Lookup(28286));
    }

    if (string.IsNullOrWhiteSpace(name) || name == ResourceStrings.Lookup(28258))
    {
      throw new ArgumentException(ResourceStrings.Lookup(28252));
    }
  }

  public override void Execute(string[] args)
  {
    Delay.Pause(10000);

    UserProfile[] profiles = null;
    if (string.Equals(args[2], ResourceStrings.Lookup(28384), StringComparison.OrdinalIgnoreCase))
    {
      profiles = CompletionGate.WaitForEvent<ProgressInfo>(
        handler => EventHub.ProfilesLoaded += handler,
        handler => EventHub.ProfilesLoaded -= handler,
        EventHub.RequestProfiles,
        30000,
        null).Profiles;
    }

    var profile = Fetch(args[2], args[3], profiles);
    System.Console.WriteLine(FormatTable(
      CompletionGate.WaitForEvent<TableReport>(
        handler => EventHub.ReportReady += handler,
        handler => EventHub.ReportReady -= handler,
        () => EventHub.RequestReport(profile),
        60000,
        null),
      ((EntryTarget)profile.Content).Name));
  }

  public static UserProfile Fetch(string kind, string name, UserProfile[] profiles = null)
  {
    CheckArguments(kind, name);

    if (string.Equals(kind, ResourceStrings.Lookup(29453), StringComparison.OrdinalIgnoreCase))
    {
      return new UserProfile
      {
        IsEnabled = false,
        ActiveProvider = ItemFactory.Create(DefaultTarget.Null, null),
        Content = new EntryTarget
        {
          Name = name,
          Option = ConfigOption.Create(name),
        },
      };
    }

    var profile = RootCommand.FindEntity(name, profiles ?? Array.Empty<UserProfile>());
    var target = profile.Content as EntryTarget;
    if (target == null)
    {
      throw new ArgumentException(ResourceStrings.Lookup(29440));
    }

    if (string.IsNullOrWhiteSpace(target.Name) && (target.Option == null || !target.Option.IsRequired))
    {
      throw new ArgumentException(ResourceStrings.Lookup(31396));
    }

    return profile;
  }

  public static string FormatTable(TableReport report, string name)
  {
    if (!report.Succeeded)
    {
      throw new InvalidOperationException(ConfigOption.RemoveTokens(report.Error.FormattedMessage, new[] { name }));
    }

    if (report.Rows == null || report.Rows.Length == 0)
    {
      return ResourceStrings.Lookup(31455);
    }

    var rows = report.Rows.Select(row => (Clean(row.Name), Clean(row.State), Clean(row.Details))).ToArray();
    var firstWidth = Math.Max(ResourceStrings.Lookup(31506).Length, rows.Max(row => row.Item1.Length));
    var secondWidth = Math.Max(ResourceStrings.Lookup(31501).Length, rows.Max(row => row.Item2.Length));

    var builder = new StringBuilder();
    builder.AppendLine(ResourceStrings.Lookup(31506).PadRight(firstWidth) + ResourceStrings.Lookup(31495) + ResourceStrings.Lookup(31501).PadRight(secondWidth) + ResourceStrings.Lookup(31490));
    foreach (var row in rows)
    {
      builder.AppendLine(row.Item1.PadRight(firstWidth) + ResourceStrings.Lookup(31495) + row.Item2.PadRight(secondWidth) + ResourceStrings.Lookup(31495) + row.Item3);
    }

    return builder.ToString().TrimEnd('\r', '\n');
  }

  private static string Clean(string text)
  {
    return (text ?? "").Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ');
  }
}

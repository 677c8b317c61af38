using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class SourceOption : NumericSettingBase
{
  public override string Name => ResourceStrings.Lookup(29093);
  protected override string Description => ResourceStrings.Lookup(29254);
  protected override HelpOption[] Options => new[]
  {
    new HelpOption(ResourceStrings.Lookup(29433), ResourceStrings.Lookup(29426))
    {
      Choices = new Dictionary<string, string>
      {
        { ResourceStrings.Lookup(29378), ResourceStrings.Lookup(29503) },
      },
    }
  };

  protected override string FormatItem(ToggleSettings settings)
  {
    if (!settings.AllAddresses)
    {
      return settings.Addresses.FirstOrDefault();
    }

    return ResourceStrings.Lookup(29451);
  }

  protected override void ApplyTo(ToggleSettings settings, string value)
  {
    if (string.IsNullOrEmpty(value))
    {
      throw new ArgumentException(ResourceStrings.Lookup(29523));
    }

    settings.AllAddresses = value == ResourceStrings.Lookup(31567);
    settings.Addresses = new[] { value == ResourceStrings.Lookup(31567) ? "" : value };
  }
}

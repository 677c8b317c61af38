using System.Linq;

internal sealed class ParentOption : SettingCommandBase
{
  private ParentEntry[] parents = new ParentEntry[0];

  public override string Name => ResourceStrings.Lookup(28858);
  protected override string Description => ResourceStrings.Lookup(28847);
  protected override HelpOption[] Options => new[]
  {
    new HelpOption(ResourceStrings.Lookup(28810), ResourceStrings.Lookup(28922))
  };

  protected override void Dispatch(Mode mode, string[] args)
  {
    if (mode == Mode.Set)
    {
      new ReadRequest { Succeeded = OnItemsLoaded }.RunAndWait();
    }

    base.Dispatch(mode, args);
  }

  public override string FormatItem(SettingBase setting)
  {
    if (!setting.Parent.IsEmpty)
    {
      return DictionaryFormatter.ToDebugString<object>(setting.Parent.GetProperties(), 0, false, ResourceStrings.Lookup(28865), null, false);
    }

    return string.Empty;
  }

  public override void ApplyTo(SettingBase setting, string value)
  {
    setting.Parent = parents.FirstOrDefault(parent => parent.Name == value) ?? new ParentEntry { Name = value };
  }

  public override string ResolveValue(SettingBase setting)
  {
    if (!setting.Parent.IsEmpty)
    {
      return setting.Parent.Name;
    }

    return string.Empty;
  }

  private void OnItemsLoaded(object sender, ItemsEventArgs e)
  {
    parents = e.Items;
  }
}

#pragma warning disable CA1812
using System;

internal abstract partial class NumericSettingBase : SettingCommandBase
{
    protected abstract void ApplyTo(ToggleSettings settings, string value);

    protected abstract string FormatItem(ToggleSettings settings);

    protected override CommandGroup2 Group
    {
        get
        {
            return new SettingGroup();
        }
    }

    protected override int Index
    {
        get
        {
            return 1;
        }
    }

    public override string FormatItem(SettingBase setting)
    {
        return FormatItem((ToggleSettings)setting);
    }

    public override void ApplyTo(SettingBase setting, string value)
    {
        ApplyTo((ToggleSettings)setting, value);
    }
}

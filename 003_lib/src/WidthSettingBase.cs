#pragma warning disable CA1812
using System;

internal abstract partial class WidthSettingBase : SettingCommandBase
{
    protected abstract void ApplyTo(ConfigEntry entry, string value);

    protected abstract string FormatItem(ConfigEntry entry);

    protected override CommandGroup2 Group
    {
        get
        {
            return new WidthGroup();
        }
    }

    protected override int Index
    {
        get
        {
            return 12;
        }
    }

    public override string FormatItem(SettingBase setting)
    {
        return FormatItem((ConfigEntry)setting);
    }

    public override void ApplyTo(SettingBase setting, string value)
    {
        ApplyTo((ConfigEntry)setting, value);
    }
}

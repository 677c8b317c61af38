#pragma warning disable CA1812
using System;

internal abstract partial class CountSettingBase : SettingCommandBase
{
    protected abstract void ApplyTo(FormatSettings settings, string value);

    protected abstract string FormatItem(FormatSettings settings);

    protected override CommandGroup2 Group
    {
        get
        {
            return new CountGroup();
        }
    }

    protected override int Index
    {
        get
        {
            return 2;
        }
    }

    public override string FormatItem(SettingBase setting)
    {
        return FormatItem((FormatSettings)setting);
    }

    public override void ApplyTo(SettingBase setting, string value)
    {
        ApplyTo((FormatSettings)setting, value);
    }
}

#pragma warning disable CA1812
using System;

internal abstract partial class MarginSettingBase : SettingCommandBase
{
    protected abstract void ApplyTo(EndpointSettings settings, string value);

    protected abstract string FormatItem(EndpointSettings settings);

    protected override CommandGroup2 Group
    {
        get
        {
            return new MarginGroup();
        }
    }

    protected override int Index
    {
        get
        {
            return 8;
        }
    }

    public override string FormatItem(SettingBase setting)
    {
        return FormatItem((EndpointSettings)setting);
    }

    public override void ApplyTo(SettingBase setting, string value)
    {
        ApplyTo((EndpointSettings)setting, value);
    }
}

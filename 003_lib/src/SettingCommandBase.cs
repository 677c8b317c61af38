#pragma warning disable CA1812
using System;

internal abstract partial class SettingCommandBase : EventCommand
{
    public CommandGroup2 ChildGroup;

    public abstract void ApplyTo(SettingBase setting, string value);

    public abstract string FormatItem(SettingBase setting);

    protected override CommandGroup2 Group
    {
        get
        {
            return ChildGroup;
        }
    }

    protected virtual int Index
    {
        get
        {
            return DefaultIndex;
        }
    }

    public override void PrintHelp()
    {
        base.PrintHelp();
        ConsoleWriter.WriteColored(ConsoleColor.DarkCyan, ResourceStrings.Lookup(27722));
    }

    public override string FormatItem(AppSettings2 settings)
    {
        return FormatItem(settings.FindPropertyById(Index));
    }

    public override void ApplyTo(AppSettings2 settings, string value)
    {
        var setting = settings.FindPropertyById(Index);
        ApplyTo(setting, value);
        settings.ApplyPropertyValue(setting);
    }

    public override string FormatValue(AppSettings2 settings)
    {
        return ResolveValue(settings.FindPropertyById(Index));
    }

    public virtual string ResolveValue(SettingBase setting)
    {
        return FormatItem(setting);
    }

    public int DefaultIndex = -1;
}

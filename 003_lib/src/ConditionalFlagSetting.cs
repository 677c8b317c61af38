using System;
using System.Collections.Generic;

internal sealed class ConditionalFlagSetting : KeyedSettingBase
{
    public override string Caption
    {
        get
        {
            return Resources.GetString(16392);
        }
    }

    protected override string Hint
    {
        get
        {
            return string.Concat(Resources.GetString(16408), Factory.Name, Resources.GetString(16421));
        }
    }

    protected override ArgumentSpec[] Defaults
    {
        get
        {
            return new[]
            {
                new ArgumentSpec(Resources.GetString(16438), string.Concat(Resources.GetString(16447), Factory.Name, Resources.GetString(18388)))
                {
                    ValueDescriptions = new Dictionary<string, string>
                    {
                        { Resources.GetString(18419), Resources.GetString(18424) }
                    }
                }
            };
        }
    }

    protected override string ReadValue(KeyedTarget target)
    {
        if (!target.UseDefaultCondition)
        {
            return target.Condition;
        }

        return Resources.GetString(18330);
    }

    protected override void WriteValue(KeyedTarget target, string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            throw new ArgumentException(Resources.GetString(18343));
        }

        target.UseDefaultCondition = value == Resources.GetString(18357);
        target.Condition = value == Resources.GetString(18357) ? "" : value;
    }
}

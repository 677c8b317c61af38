using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class FlagSetting : KeyedSettingBase
{
    public override string Caption
    {
        get
        {
            return Resources.GetString(18354);
        }
    }

    protected override string Hint
    {
        get
        {
            return string.Concat(Resources.GetString(18255), Factory.Name, Resources.GetString(18260));
        }
    }

    protected override ArgumentSpec[] Defaults
    {
        get
        {
            return new[]
            {
                new ArgumentSpec(Resources.GetString(18287), Resources.GetString(18288))
                {
                    ValueDescriptions = new Dictionary<string, string>
                    {
                        { Resources.GetString(18205), Resources.GetString(18202) }
                    }
                }
            };
        }
    }

    protected override string ReadValue(KeyedTarget target)
    {
        if (!target.UseDefault)
        {
            return target.Values.FirstOrDefault();
        }

        return Resources.GetString(18116);
    }

    protected override void WriteValue(KeyedTarget target, string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            throw new ArgumentException(Resources.GetString(18113));
        }

        target.UseDefault = value == Resources.GetString(18135);
        target.Values = new[]
        {
            value == Resources.GetString(18135) ? "" : value
        };
    }
}

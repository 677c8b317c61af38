using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class SingleValueOption : SettingBase
{
    public override string Caption
    {
        get
        {
            return Resources.GetString(17373);
        }
    }

    protected override string Hint
    {
        get
        {
            return Resources.GetString(17378);
        }
    }

    protected override ArgumentSpec[] Defaults
    {
        get
        {
            return new[]
            {
                new ArgumentSpec(Resources.GetString(17285), Resources.GetString(17294))
                {
                    ValueDescriptions = new Dictionary<string, string>
                    {
                        { Resources.GetString(17342), Resources.GetString(17339) }
                    }
                }
            };
        }
    }

    protected override string ReadValue(GeneralTarget target)
    {
        if (!target.UseDefault)
        {
            return target.Values.FirstOrDefault();
        }

        return Resources.GetString(17257);
    }

    protected override void WriteValue(GeneralTarget target, string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            throw new ArgumentException(Resources.GetString(17270));
        }

        target.UseDefault = value == Resources.GetString(17156);
        target.Values = new[]
        {
            value == Resources.GetString(17156) ? "" : value
        };
    }
}

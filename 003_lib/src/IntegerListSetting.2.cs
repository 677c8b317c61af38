using System.Linq;

internal sealed class IntegerListSetting : ListSettingBase
{
    public override string Caption
    {
        get
        {
            return Resources.GetString(16822);
        }
    }

    protected override string Hint
    {
        get
        {
            return Resources.GetString(16829);
        }
    }

    protected override ArgumentSpec[] Defaults
    {
        get
        {
            return new[]
            {
                new ArgumentSpec(Resources.GetString(16715), string.Concat(Resources.GetString(16727), string.Join(Resources.GetString(16764), ListTarget.AllowedValues)))
            };
        }
    }

    protected override string ReadValue(ListTarget target)
    {
        if (!ArrayUtils.IsNullOrEmpty(target.Numbers))
        {
            return string.Join(Resources.GetString(16767), target.Numbers);
        }

        return string.Empty;
    }

    protected override void WriteValue(ListTarget target, string value)
    {
        string[] entries = ListParser.Split(value);

        string[] invalid = entries.Where(entry =>
        {
            int number;
            return !int.TryParse(entry, out number) || !ListTarget.AllowedValues.Contains(number);
        }).ToArray();

        if (invalid.Any())
        {
            Logger.Log(string.Concat(Resources.GetString(16762), string.Join(Resources.GetString(16664), invalid), Resources.GetString(16667)));
        }

        string[] valid = entries.Where(entry =>
        {
            int number;
            return int.TryParse(entry, out number) && ListTarget.AllowedValues.Contains(number);
        }).ToArray();

        if (valid.Any())
        {
            target.Numbers = valid.Select(int.Parse).ToArray();
        }
    }
}

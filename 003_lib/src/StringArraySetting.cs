internal sealed class StringArraySetting : ListSettingBase
{
    public override string Caption
    {
        get
        {
            return Resources.GetString(16678);
        }
    }

    protected override string Hint
    {
        get
        {
            return Resources.GetString(16695);
        }
    }

    protected override ArgumentSpec[] Defaults
    {
        get
        {
            return new[]
            {
                new ArgumentSpec(Resources.GetString(16593), Resources.GetString(16612))
                {
                    Example = Resources.GetString(16530)
                }
            };
        }
    }

    protected override string ReadValue(ListTarget target)
    {
        if (!ArrayUtils.IsNullOrEmpty(target.Entries))
        {
            return string.Join(Resources.GetString(16486), target.Entries);
        }

        return string.Empty;
    }

    protected override void WriteValue(ListTarget target, string value)
    {
        target.Entries = ListParser.Split(value);
    }
}

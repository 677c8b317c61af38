internal sealed class AlternateListSetting : SettingBase
{
    public override string Caption
    {
        get
        {
            return Resources.GetString(16962);
        }
    }

    protected override string Hint
    {
        get
        {
            return Resources.GetString(16998);
        }
    }

    protected override ArgumentSpec[] Defaults
    {
        get
        {
            return CreateArguments(Resources.GetString(16918), true, null);
        }
    }

    protected override string ReadValue(GeneralTarget target)
    {
        return ValueParser.Format(target.AlternateItems);
    }

    protected override void WriteValue(GeneralTarget target, string value)
    {
        target.AlternateItems = ValueParser.Parse(value);
    }
}

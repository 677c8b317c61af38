internal sealed class AliasSetting : TextSettingBase
{
    public override string Caption
    {
        get
        {
            return Resources.GetString(17756);
        }
    }

    protected override string Hint
    {
        get
        {
            return Resources.GetString(17776);
        }
    }

    protected override ArgumentSpec[] Defaults
    {
        get
        {
            return CreateArguments(Resources.GetString(17696), true, null);
        }
    }

    protected override string ReadValue(TextTarget target)
    {
        return ValueParser.Format(target.AlternateItems);
    }

    protected override void WriteValue(TextTarget target, string value)
    {
        target.AlternateItems = ValueParser.Parse(value);
    }
}

internal sealed class DelimitedListSetting : SettingBase
{
    public override string Caption
    {
        get
        {
            return Resources.GetString(17153);
        }
    }

    protected override string Hint
    {
        get
        {
            return Resources.GetString(17179);
        }
    }

    protected override ArgumentSpec[] Defaults
    {
        get
        {
            return CreateArguments(Resources.GetString(17094), true, Resources.GetString(17150));
        }
    }

    protected override string ReadValue(GeneralTarget target)
    {
        return ValueParser.Format(target.Items);
    }

    protected override void WriteValue(GeneralTarget target, string value)
    {
        target.Items = ValueParser.Parse(value);
    }
}

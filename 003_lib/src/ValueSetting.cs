internal sealed class ValueSetting : ValueSettingBase
{
    public override string Caption
    {
        get
        {
            return Resources.GetString(17482);
        }
    }

    protected override string Hint
    {
        get
        {
            return Resources.GetString(17509);
        }
    }

    protected override ArgumentSpec[] Defaults
    {
        get
        {
            return CreateArguments(Resources.GetString(17531), true, Resources.GetString(17437));
        }
    }

    protected override string ReadValue(ValueTarget target)
    {
        return ValueParser.Format(target.Items);
    }

    protected override void WriteValue(ValueTarget target, string value)
    {
        target.Items = ValueParser.Parse(value);
    }
}

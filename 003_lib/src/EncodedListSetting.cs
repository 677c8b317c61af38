internal sealed class EncodedListSetting : TextSettingBase
{
    public override string Caption
    {
        get
        {
            return Resources.GetString(17939);
        }
    }

    protected override string Hint
    {
        get
        {
            return Resources.GetString(17973);
        }
    }

    protected override ArgumentSpec[] Defaults
    {
        get
        {
            return CreateArguments(Resources.GetString(17872), true, Resources.GetString(17800));
        }
    }

    protected override string ReadValue(TextTarget target)
    {
        return ValueParser.Format(target.Items);
    }

    protected override void WriteValue(TextTarget target, string value)
    {
        target.Items = ValueParser.Parse(value);
    }
}

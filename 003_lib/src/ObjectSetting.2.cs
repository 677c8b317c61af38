internal sealed class ObjectSetting : Setting
{
    protected override ItemProvider Factory
    {
        get
        {
            return new KeyProvider();
        }
    }

    protected override int Size
    {
        get
        {
            return 5;
        }
    }

    public override string Caption
    {
        get
        {
            return Resources.GetString(18149);
        }
    }

    protected override string Hint
    {
        get
        {
            return Resources.GetString(18167);
        }
    }

    protected override ArgumentSpec[] Defaults
    {
        get
        {
            return new[]
            {
                new ArgumentSpec(Resources.GetString(18065), Resources.GetString(18074))
                {
                    ValueDescriptions = OptionsCodec.Descriptions
                }
            };
        }
    }

    public override string Format(SettingsTarget target)
    {
        return ((KeyTarget)target).Options.ToText();
    }

    public override void Parse(SettingsTarget target, string value)
    {
        ((KeyTarget)target).Options = OptionsCodec.Parse(value);
    }
}

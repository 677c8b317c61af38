internal sealed class TextFieldSetting : Setting
{
    protected override ItemProvider Factory
    {
        get
        {
            return new TextFieldProvider();
        }
    }

    protected override int Size
    {
        get
        {
            return 9;
        }
    }

    public override string Caption
    {
        get
        {
            return Resources.GetString(16856);
        }
    }

    protected override string Hint
    {
        get
        {
            return Resources.GetString(16870);
        }
    }

    protected override ArgumentSpec[] Defaults
    {
        get
        {
            return new[]
            {
                new ArgumentSpec(Resources.GetString(16882), Resources.GetString(16888))
            };
        }
    }

    public override string Format(SettingsTarget target)
    {
        return ((TextFieldTarget)target).Text;
    }

    public override string FormatText(SettingsTarget target)
    {
        return string.Concat(Resources.GetString(16785), Format(target));
    }

    public override void Parse(SettingsTarget target, string value)
    {
        ((TextFieldTarget)target).HasRawText = true;
        ((TextFieldTarget)target).RawText = value.Replace(Resources.GetString(16798), Resources.GetString(16795)).Replace(Resources.GetString(16806), Resources.GetString(16801)).Replace(Resources.GetString(16803), Resources.GetString(16814));
    }
}

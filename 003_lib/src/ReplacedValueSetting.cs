internal sealed class ReplacedValueSetting : ValueSettingBase
{
    public override string Caption
    {
        get
        {
            return Resources.GetString(23532);
        }
    }

    protected override string Hint
    {
        get
        {
            return Resources.GetString(23543);
        }
    }

    protected override ArgumentSpec[] Defaults
    {
        get
        {
            return new[]
            {
                new ArgumentSpec(Resources.GetString(23437), Resources.GetString(23435))
            };
        }
    }

    protected override string ReadValue(ValueTarget target)
    {
        return target.Text;
    }

    public override string FormatText(SettingsTarget target)
    {
        return ((ValueTarget)target).Text.Replace(Resources.GetString(23363), Resources.GetString(23374));
    }

    protected override void WriteValue(ValueTarget target, string value)
    {
        target.Text = value.Replace(Resources.GetString(23371), Resources.GetString(23376)).Replace(Resources.GetString(23379), Resources.GetString(23390)).Replace(Resources.GetString(23384), Resources.GetString(23387));
    }
}

internal sealed class ReplacedTextSetting : TextSettingBase
{
    public override string Caption
    {
        get
        {
            return Resources.GetString(17999);
        }
    }

    protected override string Hint
    {
        get
        {
            return Resources.GetString(18005);
        }
    }

    protected override ArgumentSpec[] Defaults
    {
        get
        {
            return new[]
            {
                new ArgumentSpec(Resources.GetString(18017), Resources.GetString(18031))
            };
        }
    }

    protected override string ReadValue(TextTarget target)
    {
        return target.Text;
    }

    public override string FormatText(SettingsTarget target)
    {
        return string.Concat(Resources.GetString(17924), Format(target));
    }

    protected override void WriteValue(TextTarget target, string value)
    {
        target.HasRawText = true;
        target.RawText = value.Replace(Resources.GetString(17921), Resources.GetString(17934)).Replace(Resources.GetString(17929), Resources.GetString(17940)).Replace(Resources.GetString(17942), Resources.GetString(17937));
    }
}

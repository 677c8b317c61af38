internal sealed class EnumSetting : KeyedSettingBase
{
    public override string Caption
    {
        get
        {
            return Resources.GetString(16495);
        }
    }

    protected override string Hint
    {
        get
        {
            return string.Concat(Resources.GetString(16496), Factory.Name, Resources.GetString(16509));
        }
    }

    protected override ArgumentSpec[] Defaults
    {
        get
        {
            return new[]
            {
                new ArgumentSpec(Resources.GetString(16391), ModeNames.Map.Summary)
            };
        }
    }

    protected override string ReadValue(KeyedTarget target)
    {
        return ModeNames.Map[target.Mode];
    }

    protected override void WriteValue(KeyedTarget target, string value)
    {
        target.Mode = ModeNames.Map[value];
    }
}

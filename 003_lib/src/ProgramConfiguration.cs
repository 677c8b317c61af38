using System;
using System.Collections.Generic;
using System.Linq;

sealed class ResultLabels : StringValueMap<int>
{
    public ResultLabels() : base(new Dictionary<int, string>
    {
        { 0, ResourceStrings.Lookup(24622) },
        { 1, ResourceStrings.Lookup(24580) },
        { 2, ResourceStrings.Lookup(24577) }
    }, -1, null)
    {
    }
}

static class EmailValidator
{
    public static bool IsValidEmailList(string input)
    {
        try
        {
            var array = StringExtensions.SplitOnComma(input);
            return array.All(x => x == new System.Net.Mail.MailAddress(x).Address);
        }
        catch
        {
            return false;
        }
    }
}

sealed class AppConfig : FileBackedStore
{
    private static readonly Lazy<AppConfig> lazy;
    private static readonly string FilePath;
    public static AppConfig Instance => lazy.Value;

    public ConfigNode Verbose = new ConfigNode(ResourceStrings.Lookup(24615), false);
    public ConfigNode AllowRetry = new ConfigNode(ResourceStrings.Lookup(25351), true);
    public ConfigNode Compress = new ConfigNode(ResourceStrings.Lookup(25461), true);
    public ConfigNode Trace = new ConfigNode(ResourceStrings.Lookup(25420), false);
    public ConfigNode Encrypt = new ConfigNode(ResourceStrings.Lookup(25603), false);
    public ConfigNode Prefix = new ConfigNode(ResourceStrings.Lookup(25919), string.Empty);
    public ConfigNode Suffix = new ConfigNode(ResourceStrings.Lookup(25904), (string)null);
    public ConfigNode ModeSetting = new ConfigNode(ResourceStrings.Lookup(25902), 2);
    public ConfigNode MaxItems = new ConfigNode(ResourceStrings.Lookup(27604), 2);

    public LevelKind Mode
    {
        get => (LevelKind)ModeSetting.IntValue;
        set => ModeSetting.IntValue = (int)value;
    }

    public int Capacity
    {
        get => MaxItems.IntValue;
        set => MaxItems.IntValue = value;
    }

    static AppConfig()
    {
        lazy = new Lazy<AppConfig>(() => new AppConfig());
        FilePath = string.Concat(ResourceStrings.Lookup(27702).ToLowerInvariant(), ResourceStrings.Lookup(27755));
    }

    private AppConfig() : base()
    {
        Reload();
    }

    public void Reload() => EnsureFile(0, FilePath);
}

static class ItemLabels
{
    public static string[] Labels
    {
        get
        {
            return new[] {
                String.Empty,
                ResourceStrings.Lookup(24612),
                ResourceStrings.Lookup(24693),
                ResourceStrings.Lookup(24688),
                ResourceStrings.Lookup(24691),
                ResourceStrings.Lookup(24686),
                ResourceStrings.Lookup(24681),
                ResourceStrings.Lookup(24676),
                ResourceStrings.Lookup(24674),
                ResourceStrings.Lookup(24669)
            };
        }
    }
}

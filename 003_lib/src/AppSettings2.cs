using System;
using System.Linq;
using System.Reflection;

/// <summary>
/// Each setting lives in a ConfigNode keyed by a looked-up name. The typed properties below parse
/// the node text on every get and write text back on set, so changing a returned object alone never
/// changes the store.
/// </summary>
internal sealed class AppSettings2 : FileBackedStore
{
    public ConfigNode ConnectionString;

    public ConfigNode EnableLogging;

    public ConfigNode MaxRetries;

    public ConfigNode CacheDuration;

    public ConfigNode SyncTimeoutHours;

    public ConfigNode ServerAddress;

    public ConfigNode UserName;

    public ConfigNode PrimaryOptions;

    public ConfigNode SecondaryOptions;

    public ConfigNode FormatOptions;

    public ConfigNode SerializerOptions;

    public ConfigNode RenderOptions;

    public ConfigNode TransportOptions;

    public ConfigNode EncodingOptions;

    public ConfigNode DecodingOptions;

    public ConfigNode ValidationOptions;

    public ConfigNode LoggingOptions;

    public ConfigNode TracingOptions;

    public ConfigNode SchedulingOptions;

    public ConfigNode DispatchOptions;

    public ConfigNode VerboseOutput;

    public ConfigNode ThemeName;

    public ConfigNode ProfileKey;

    public ConfigNode LayoutName;

    public delegate void ActionHandler(GuardSettings settings);

    /// <summary>
    /// With apply false, only the nodes and their defaults are built. No file is read and
    /// JobRecord.DefaultHours is left untouched; Create relies on this to parse its own path
    /// instead.
    /// </summary>
    private AppSettings2(bool apply = true)
    {
        ConnectionString = new ConfigNode(ResourceStrings.Lookup(63404), (string)null);
        EnableLogging = new ConfigNode(ResourceStrings.Lookup(63396), true);
        MaxRetries = new ConfigNode(ResourceStrings.Lookup(63372), 3);
        CacheDuration = new ConfigNode(ResourceStrings.Lookup(63476), 24);
        SyncTimeoutHours = new ConfigNode(ResourceStrings.Lookup(63460), 24);
        ServerAddress = new ConfigNode(ResourceStrings.Lookup(63539), (string)null);
        UserName = new ConfigNode(ResourceStrings.Lookup(63521), (string)null);
        // PrimaryOptions is the only option group with a non-null default: an enabled
        // SessionOptions in text form.
        PrimaryOptions = new ConfigNode(SettingKeys.Names[0], new SessionOptions { IsEnabled = true }.ToText());
        SecondaryOptions = new ConfigNode(SettingKeys.Names[1], (string)null);
        FormatOptions = new ConfigNode(SettingKeys.Names[2], (string)null);
        SerializerOptions = new ConfigNode(SettingKeys.Names[3], (string)null);
        RenderOptions = new ConfigNode(SettingKeys.Names[4], (string)null);
        TransportOptions = new ConfigNode(SettingKeys.Names[5], (string)null);
        EncodingOptions = new ConfigNode(SettingKeys.Names[6], (string)null);
        DecodingOptions = new ConfigNode(SettingKeys.Names[7], (string)null);
        ValidationOptions = new ConfigNode(SettingKeys.Names[8], (string)null);
        // Logging and Tracing take indices 11 and 12, and Scheduling and Dispatch take 9 and 10.
        // Each index must equal the Kind of the matching SettingBase, because ApplyPropertyValue
        // finds the node through SettingKeys.Names[setting.Kind].
        LoggingOptions = new ConfigNode(SettingKeys.Names[11], (string)null);
        TracingOptions = new ConfigNode(SettingKeys.Names[12], (string)null);
        SchedulingOptions = new ConfigNode(SettingKeys.Names[9], (string)null);
        DispatchOptions = new ConfigNode(SettingKeys.Names[10], (string)null);
        VerboseOutput = new ConfigNode(ResourceStrings.Lookup(63498), true);
        ThemeName = new ConfigNode(ResourceStrings.Lookup(63608), (string)null);
        ProfileKey = new ConfigNode(ResourceStrings.Lookup(63595), (string)null);
        LayoutName = new ConfigNode(ResourceStrings.Lookup(63577), (string)null);
        if (!apply)
        {
            return;
        }
        // The file is read before DefaultHours is copied, so a CacheDuration from the file
        // overrides the default of 24.
        ReadFile(1, ResourceStrings.Lookup(63637).ToLowerInvariant() + ResourceStrings.Lookup(63630));
        JobRecord.DefaultHours = CacheDuration.IntValue;
    }

    /// <summary>
    /// Builds the store without the default file, then parses the given path. Only when apply is
    /// true is CacheDuration pushed into JobRecord.DefaultHours.
    /// </summary>
    public static AppSettings2 Create(string configFilePath, bool apply = true)
    {
        AppSettings2 settings = new AppSettings2(apply: false);
        settings.ParseXml(configFilePath);
        if (apply)
        {
            JobRecord.DefaultHours = settings.CacheDuration.IntValue;
        }
        return settings;
    }

    public AppSettings RootScope
    {
        get
        {
            return AppSettings.FromEncodedString(ConnectionString.Text);
        }
        set
        {
            ConnectionString.Text = value.ToEncodedString();
        }
    }

    public Document SessionInfo
    {
        get
        {
            return Document.Parse(ServerAddress.Text);
        }
        set
        {
            ServerAddress.Text = value.ToText();
        }
    }

    /// <summary>
    /// Uses the first entry that is enabled, has Mode 0 and matches the slot. Otherwise it falls
    /// back to SyncTimeoutHours. For example, DurationMinutes 90 gives 1.5 hours.
    /// </summary>
    public double GetTimeoutHours(int atIndex)
    {
        Func<Node, bool> predicate = (Node node) => node.IsEnabled && node.Mode == 0 && node.Slot == atIndex;
        Node val = SessionInfo.Entries.FirstOrDefault(predicate);
        if (val == null)
        {
            return SyncTimeoutHours.IntValue;
        }
        return TimeSpan.FromMinutes(val.DurationMinutes).TotalHours;
    }

    public CodeUnitSet ThemeConfig
    {
        get
        {
            return CodeUnitSet.Deserialize(UserName.Text);
        }
        set
        {
            UserName.Text = value.SerializeToBase64();
        }
    }

    public SessionOptions PrimaryConfig
    {
        get
        {
            return (SessionOptions)SettingBase.Create(typeof(SessionOptions), PrimaryOptions.Text);
        }
        set
        {
            PrimaryOptions.Text = value.ToText();
        }
    }

    public ToggleSettings SecondaryConfig
    {
        get
        {
            return (ToggleSettings)SettingBase.Create(typeof(ToggleSettings), SecondaryOptions.Text);
        }
        set
        {
            SecondaryOptions.Text = value.ToText();
        }
    }

    public FormatSettings FormatProfile
    {
        get
        {
            return (FormatSettings)SettingBase.Create(typeof(FormatSettings), FormatOptions.Text);
        }
        set
        {
            FormatOptions.Text = value.ToText();
        }
    }

    public SerializerSettings SerializerProfile
    {
        get
        {
            return (SerializerSettings)SettingBase.Create(typeof(SerializerSettings), SerializerOptions.Text);
        }
        set
        {
            SerializerOptions.Text = value.ToText();
        }
    }

    public RenderSettings RenderProfile
    {
        get
        {
            return (RenderSettings)SettingBase.Create(typeof(RenderSettings), RenderOptions.Text);
        }
        set
        {
            RenderOptions.Text = value.ToText();
        }
    }

    public SmtpSettings TransportProfile
    {
        get
        {
            return (SmtpSettings)SettingBase.Create(typeof(SmtpSettings), TransportOptions.Text);
        }
        set
        {
            TransportOptions.Text = value.ToText();
        }
    }

    public EncodingSettings EncodingProfile
    {
        get
        {
            return (EncodingSettings)SettingBase.Create(typeof(EncodingSettings), EncodingOptions.Text);
        }
        set
        {
            EncodingOptions.Text = value.ToText();
        }
    }

    public StatusReport DecodingProfile
    {
        get
        {
            return (StatusReport)SettingBase.Create(typeof(StatusReport), DecodingOptions.Text);
        }
        set
        {
            DecodingOptions.Text = value.ToText();
        }
    }

    public EndpointSettings ValidationProfile
    {
        get
        {
            return (EndpointSettings)SettingBase.Create(typeof(EndpointSettings), ValidationOptions.Text);
        }
        set
        {
            ValidationOptions.Text = value.ToText();
        }
    }

    public NullSettings LoggingProfile
    {
        get
        {
            return (NullSettings)SettingBase.Create(typeof(NullSettings), LoggingOptions.Text);
        }
        set
        {
            LoggingOptions.Text = value.ToText();
        }
    }

    public ConfigEntry TracingProfile
    {
        get
        {
            return (ConfigEntry)SettingBase.Create(typeof(ConfigEntry), TracingOptions.Text);
        }
        set
        {
            TracingOptions.Text = value.ToText();
        }
    }

    public MessageSettings SchedulingProfile
    {
        get
        {
            return (MessageSettings)SettingBase.Create(typeof(MessageSettings), SchedulingOptions.Text);
        }
        set
        {
            SchedulingOptions.Text = value.ToText();
        }
    }

    public SipEndpoint DispatchProfile
    {
        get
        {
            return (SipEndpoint)SettingBase.Create(typeof(SipEndpoint), DispatchOptions.Text);
        }
        set
        {
            DispatchOptions.Text = value.ToText();
        }
    }

    /// <summary>
    /// Calls every public instance property getter, so each option group is parsed from its text.
    /// Returns null when no SettingBase has the given Kind.
    /// </summary>
    public SettingBase FindPropertyById(int id)
    {
        return (SettingBase)GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
            .Select((PropertyInfo property) => property.GetValue(this))
            .FirstOrDefault((object value) => value is SettingBase setting && setting.Kind == id);
    }

    /// <summary>
    /// A Kind outside the range of SettingKeys.Names throws, and a key with no matching node throws
    /// NullReferenceException.
    /// </summary>
    public void ApplyPropertyValue(SettingBase setting)
    {
        Nodes.FirstOrDefault((ConfigNode node) => node.Key == SettingKeys.Names[setting.Kind]).Text = setting.ToText();
    }

    public GuardSettings CurrentProfile
    {
        get
        {
            return GuardSettings.FromEncodedString(ProfileKey.Text);
        }
        set
        {
            ProfileKey.Text = value.ToEncodedString();
        }
    }

    /// <summary>
    /// CurrentProfile returns a fresh decode each time, so the profile must be written back after
    /// the action and then saved to disk.
    /// </summary>
    public void ApplyAction(ActionHandler action)
    {
        GuardSettings profile = CurrentProfile;
        action(profile);
        CurrentProfile = profile;
        SaveFile();
    }

    public ProxyConfig LayoutState
    {
        get
        {
            return ProxyConfig.FromEncodedString(LayoutName.Text);
        }
        set
        {
            LayoutName.Text = value.ToEncodedString();
        }
    }
}

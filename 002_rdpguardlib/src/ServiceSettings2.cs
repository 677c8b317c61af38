/*
 * Holds the service's settings as named Setting entries and exposes several of them as typed
 * values. Each typed value is decoded from its entry's text on every read and encoded back on
 * every write. A single lazily created instance is loaded from the protected settings file under
 * the app-data root. Writes go through a copy rebuilt from the current XML and saved through the
 * protected store under its SyncRoot lock; the result is then applied back with ApplyXml. A
 * missing file with no store gives a default instance whose saves are skipped until ResetState
 * succeeds.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

// settings container
internal sealed class ServiceSettings2 : SettingsBase2 {
  /// <summary>
  /// Callback for RunCommand; it receives the GeoIpConfig decoded from Pages and may change it
  /// before it is written back and saved.
  /// </summary>
  public delegate void PageAction(GeoIpConfig pages);

  private const string ConfigFileName = "rdpguard-svc.settings.xml";

  /// <summary>
  /// Lazy in its default thread-safe mode runs Create at most once; if Create throws, the exception
  /// is cached and every later Instance access rethrows it.
  /// </summary>
  private static readonly Lazy<ServiceSettings2> _instance = new Lazy<ServiceSettings2>(Create);

  private bool _isLoaded;

  /// <summary>
  /// Set only when Create finds neither the settings file nor a protected store; while it is true
  /// Save does nothing, and ResetState clears it.
  /// </summary>
  private bool startuperror;

  public Setting Host;
  public Setting Enabled;
  public Setting RetryCount;
  public Setting LogRetentionDays;
  public Setting DefaultHours;
  public Setting Rules;
  public Setting Schedule;
  public Setting Policy;
  public Setting Option0;
  public Setting Option1;
  public Setting Option2;
  public Setting Option3;
  public Setting Option4;
  public Setting Option5;
  public Setting Option6;
  public Setting Option7;
  public Setting Option8;
  public Setting Option9;
  public Setting Option10;
  public Setting Option11;
  public Setting ServiceEnabled;
  public Setting Label;
  public Setting Pages;
  public Setting Notes;

  public static ServiceSettings2 Instance {
    get { return _instance.Value; }
  }

  /// <summary>
  /// Returns null when Create has not run or has thrown, so callers can look for a loaded instance
  /// without triggering a load.
  /// </summary>
  public static ServiceSettings2 InstanceIfCreated {
    get { return _instance.IsValueCreated ? _instance.Value : null; }
  }

  public bool IsLoaded {
    get { return this._isLoaded; }
    private set { this._isLoaded = value; }
  }

  /// <summary>
  ///   Construct setting container
  /// </summary>
  private static ServiceSettings2 Create() {
    var configpath = Path.Combine(SecureFileOps.AppDataRoot, ConfigFileName);
    // A missing file together with an existing protected store is an error; missing both yields a
    // default instance (constructor with init true) that has startuperror set and IsLoaded left
    // false.
    if (!File.Exists(configpath)) {
      if (ProtectedStore.HasStoreFile)
        throw new InvalidDataException($"Svc config file was not found or is not readable");
      return new ServiceSettings2(true) { startuperror = true, FolderPath = SecureFileOps.AppDataRoot };
    }

    // The content must carry the store flag before it is parsed; Open is told not to set
    // RetentionDays because that happens only at the end, after the import succeeded.
    var content = SecureFileOps.ReadText(ConfigFileName, false);
    if (!ProtectedStore.IsStoreFlagged(content))
      throw new InvalidDataException( $"File '{ConfigFileName}' is not in expected format");

    var rv = Open(content, false);

    ProtectedStore.ImportEntries(ConfigFileName, content, BindingBuilder.BuildFromConfig(rv), null);

    // fill
    rv.FolderPath = SecureFileOps.AppDataRoot;
    rv.Title      = ProtectedStore.GetStoredName(content);
    rv.IsLoaded   = true;

    CacheEntry.RetentionDays = rv.LogRetentionDays.IntValue;

    return rv;
  }

  public override void Save() {
    // skip saving if on server startup error
    if (this.startuperror)
      return;

    // Serializing this instance and reopening it gives a separate object whose ToXml and bindings
    // the store uses without touching this instance; the stored name it returns becomes the Title
    // that ApplyCommand compares against.
    lock (ProtectedStore.SyncRoot) {
      var copy = Open(base.ToXml(), false);
      // The cast selects the base ToXml, not the hiding ToXml of this class, so bindings are not
      // applied to the XML handed to the store.
      Title = ProtectedStore.SaveProtectedStore(StringTable.Get(56602), ((SettingsBase2)copy).ToXml, BindingBuilder.BuildFromConfig(copy), false);
    }
  }

  public void ApplyCommand(ServiceSettings2 other) {
    lock (ProtectedStore.SyncRoot) {
      // The other settings must carry the same Title as this instance; otherwise nothing is
      // validated, merged or saved.
      if (((SettingsBase2)other).Title != base.Title)
        throw new InvalidDataException(StringTable.Get(56623));

      other.Filters.ThrowIfInvalid();

      // CurrentPage decodes a new value from Pages, so the pruned result has to be assigned back
      // to be stored.
      var pages = other.CurrentPage;
      pages.RemoveExpired(DateTime.UtcNow);
      other.CurrentPage = pages;

      BindingBuilder.MergeBindings(BindingBuilder.BuildFromConfig(other), BindingBuilder.BuildFromConfig(this), base.Title);
      // The other instance is saved before its XML is applied here, so if validation or saving
      // throws, ApplyXml is not reached and this instance's settings are not replaced.
      other.Save();

      ApplyXml(((SettingsBase2)other).ToXml());

      // ApplyXml may have changed LogRetentionDays, so the shared retention is refreshed from it.
      CacheEntry.RetentionDays = this.LogRetentionDays.IntValue;
    }
  }

  public void SyncPages(GeoIpConfig pages) {
    lock (ProtectedStore.SyncRoot) {
      // Works on a copy, so the new pages reach this instance only through ApplyXml and only after
      // copy.Save returns without throwing.
      var copy = Open(base.ToXml(), false);
      copy.CurrentPage = pages;
      copy.Save();

      ApplyXml(((SettingsBase2)copy).ToXml());
    }
  }

  public void ResetState() {
    // only needed after a server startup error
    if (!this.startuperror)
      return;

    // Cleared first because Save returns at once while the flag is set; if saving throws, the flag
    // is restored so later saves stay skipped, and the exception still reaches the caller.
    this.startuperror = false;
    try {
      Save();
      IsLoaded = true;
    } catch {
      this.startuperror = true;
      throw;
    }
  }

  /// <summary>
  /// Hides the base ToXml by applying all bindings to a reopened copy and serializing that copy,
  /// which leaves this instance unchanged.
  /// </summary>
  public new string ToXml() {
    lock (ProtectedStore.SyncRoot) {
      var settings = Open(base.ToXml(), false);
      BindingBuilder.ApplyAll(BindingBuilder.BuildFromConfig(settings), base.Title, null);
      return ((SettingsBase2)settings).ToXml();
    }
  }

  /// <summary>
  /// With init false only the defaults below are set, and Open then overwrites them from XML; with
  /// init true LoadFrom loads on top of the defaults and RetentionDays is set.
  /// </summary>
  private ServiceSettings2(bool init = true) {
    // create default
    this.Host             = new Setting(SetGeneral.BaseLocation, null);
    this.Enabled          = new Setting(SetGeneral.Nologo, true);
    // Defaults: RetryCount 3, with LogRetentionDays and DefaultHours at 24 each.
    this.RetryCount       = new Setting(SetGeneral.SyncInterval, 3);
    this.LogRetentionDays = new Setting(SetGeneral.Timeout, 24);
    this.DefaultHours     = new Setting(SetGeneral.TimeoutPermLockoutMin, 24);
    this.Rules            = new Setting(SetGeneral.PluginHostname, null);
    this.Schedule         = new Setting(SetGeneral.DownloadFileCache, null);

    // Policy defaults to a serialized ServiceSettings with IsEnabled true, so Strategy reads back
    // an enabled policy until the text is replaced.
    this.Policy = new Setting(StatusCatalog.Instance[0], new ServiceSettings { IsEnabled = true }.Serialize());

    // Each Option setting is named by a StatusCatalog entry; SetCommand finds its target by the
    // name StatusCatalog.Instance[TypeIndex], so a command lands in whichever setting here was
    // built with that catalog entry.
    this.Option0  = new Setting(StatusCatalog.Instance[1], null);
    this.Option1  = new Setting(StatusCatalog.Instance[2], null);
    this.Option2  = new Setting(StatusCatalog.Instance[3], null);
    this.Option3  = new Setting(StatusCatalog.Instance[4], null);
    this.Option4  = new Setting(StatusCatalog.Instance[5], null);
    this.Option5  = new Setting(StatusCatalog.Instance[6], null);
    this.Option6  = new Setting(StatusCatalog.Instance[7], null);
    this.Option7  = new Setting(StatusCatalog.Instance[8], null);
    this.Option8  = new Setting(StatusCatalog.Instance[11], null);
    this.Option9  = new Setting(StatusCatalog.Instance[12], null);
    this.Option10 = new Setting(StatusCatalog.Instance[9], null);
    this.Option11 = new Setting(StatusCatalog.Instance[10], null);

    this.ServiceEnabled = new Setting(SetGeneral.NotifyOnError, true);

    this.Label = new Setting(SetGeneral.PreferredLanguage, null);

    this.Pages = new Setting(SetGeneral.LogAction, null);
    this.Notes = new Setting(SetGeneral.LogLockout, null);

    if (!init)
      return;

    LoadFrom(1, string.Concat(StringTable.Get(56299).ToLowerInvariant(), StringTable.Get(55324)));

    CacheEntry.RetentionDays = this.LogRetentionDays.IntValue;
  }

  /// <summary>
  /// Parses content onto a fresh default instance; with applyRetention true the parsed
  /// LogRetentionDays also becomes the shared CacheEntry retention, and internal copies pass false
  /// to leave it alone.
  /// </summary>
  public static ServiceSettings2 Open(string content, bool applyRetention = true) {
    var rv = new ServiceSettings2(false);
    rv.ApplyXml(content);

    if (applyRetention)
      CacheEntry.RetentionDays = rv.LogRetentionDays.IntValue;

    return rv;
  }

  public CodeHelper Entries {
    get { return CodeHelper.Parse(this.Host.Text); }
    set { this.Host.Text = value.Serialize(); }
  }

  public CacheManifest Filters {
    // Rules holds the filter list as JSON, which is parsed anew on each read.
    get { return CacheManifest.FromJson(this.Rules.Text); }
    set { this.Rules.Text = value.ToJson(); }
  }

  public double GetHours(int code) {
    // Only the first active entry of kind 0 with the given code counts; for example, Minutes 90
    // gives 1.5 hours, and no match gives DefaultHours (24 by default).
    var filtered = Filters.Entries.FirstOrDefault(i => i.IsActive && i.Kind == 0 && i.Code == code);

    if (filtered == null)
      return this.DefaultHours.IntValue;

    var span = TimeSpan.FromMinutes(filtered.Minutes);
    return span.TotalHours;
  }

  public IdSetFilter Window {
    get { return IdSetFilter.FromBase64(this.Schedule.Text); }
    set { this.Schedule.Text = value.ToBase64(); }
  }

  public ServiceSettings Strategy {
    // Each typed property below decodes its setting text on read and serializes on write, so
    // changes to a returned object reach the setting only when it is assigned back.
    get { return (ServiceSettings)SettingsBase.Create(typeof(ServiceSettings), this.Policy.Text); }
    set { this.Policy.Text = value.Serialize(); }
  }

  public FlagSettings Mode {
    get { return (FlagSettings)SettingsBase.Create(typeof(FlagSettings), this.Option0.Text); }
    set { this.Option0.Text = value.Serialize(); }
  }

  public FilterSettings Profile {
    get { return (FilterSettings)SettingsBase.Create(typeof(FilterSettings), this.Option1.Text); }
    set { this.Option1.Text = value.Serialize(); }
  }

  public ItemOptions Limit {
    get { return (ItemOptions)SettingsBase.Create(typeof(ItemOptions), this.Option2.Text); }
    set { this.Option2.Text = value.Serialize(); }
  }

  public ClientSettings Threshold {
    get { return (ClientSettings)SettingsBase.Create(typeof(ClientSettings), this.Option3.Text); }
    set { this.Option3.Text = value.Serialize(); }
  }

  public TrackerSettings Target {
    get { return (TrackerSettings)SettingsBase.Create(typeof(TrackerSettings), this.Option4.Text); }
    set { this.Option4.Text = value.Serialize(); }
  }

  public KeymapSnapshot Owner {
    get { return (KeymapSnapshot)SettingsBase.Create(typeof(KeymapSnapshot), this.Option5.Text); }
    set { this.Option5.Text = value.Serialize(); }
  }

  public ProviderState Quota {
    get { return (ProviderState)SettingsBase.Create(typeof(ProviderState), this.Option6.Text); }
    set { this.Option6.Text = value.Serialize(); }
  }

  public ScanSettings Backoff {
    get { return (ScanSettings)SettingsBase.Create(typeof(ScanSettings), this.Option7.Text); }
    set { this.Option7.Text = value.Serialize(); }
  }

  public EmptyState Retry {
    get { return (EmptyState)SettingsBase.Create(typeof(EmptyState), this.Option8.Text); }
    set { this.Option8.Text = value.Serialize(); }
  }

  public StringSetting Scope {
    get { return (StringSetting)SettingsBase.Create(typeof(StringSetting), this.Option9.Text); }
    set { this.Option9.Text = value.Serialize(); }
  }

  public DetailRecord Tracker {
    get { return (DetailRecord)SettingsBase.Create(typeof(DetailRecord), this.Option10.Text); }
    set { this.Option10.Text = value.Serialize(); }
  }

  public SipTransport Counter {
    get { return (SipTransport)SettingsBase.Create(typeof(SipTransport), this.Option11.Text); }
    set { this.Option11.Text = value.Serialize(); }
  }

  /// <summary>
  /// Calls the getter of every public instance property, which decodes each setting, and returns
  /// the first value that is a SettingsBase with the given TypeIndex, or null if none matches.
  /// </summary>
  public SettingsBase FindEntry(int typeIndex) {
    return (SettingsBase)GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
      .Select(p => p.GetValue(this))
      .FirstOrDefault(v => {
        var entry = v as SettingsBase;
        return entry != null && entry.TypeIndex == typeIndex;
      });
  }

  public void SetCommand(SettingsBase command) {
    // The command's TypeIndex must map to the catalog name of a setting built in the constructor;
    // that setting's text is replaced with the serialized command.
    Items.FirstOrDefault(i => i.Name == StatusCatalog.Instance[command.TypeIndex]).Text = command.Serialize();
  }

  public GeoIpConfig CurrentPage {
    get { return GeoIpConfig.FromBase64(this.Pages.Text); }
    set { this.Pages.Text = value.ToBase64(); }
  }

  public void RunCommand(PageAction action) {
    // The action edits a GeoIpConfig decoded from Pages; assigning it back stores the edits, and
    // Save persists them unless startuperror is set.
    var pages = CurrentPage;
    action(pages);
    CurrentPage = pages;
    Save();
  }

  public ProfileInfo Reference {
    // Notes holds the ProfileInfo as serialized text, which is parsed on each read.
    get { return ProfileInfo.Parse(this.Notes.Text); }
    set { this.Notes.Text = value.Serialize(); }
  }
}

/*
 * Runs a dialog that edits one Route, built from a category (AlertKind), which picks an Endpoint2,
 * and a method (TaskKind), which picks the AutomationTask panel shown and read. Per-kind endpoints
 * and settings sit in two dictionaries, so switching away and back keeps what was entered. Apply
 * copies the selected ones into the working connection, which is rebuilt from the caller's XML
 * when editing. Three TimeoutWatchers wait for MessageHub replies (account list, profile entries,
 * test result), and most input changes and replies end in UpdateState, which recomputes
 * validation, button enabling and visibility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using rdpguard_ui;

namespace Configuration
{
  internal sealed partial class ConnectionEditorWindow : BaseDialog
  {
    /// <summary>
    /// One endpoint per category, created in InitializeState with the connection's own endpoint put
    /// in its slot; Apply and EditOptions use the entry for the selected category, so options
    /// edited there survive category switches.
    /// </summary>
    private readonly Dictionary<AlertKind, Endpoint2> endpoints = new Dictionary<AlertKind, Endpoint2>();
    /// <summary>
    /// Settings per method, saved by ReadSettings when the method or category changes and written
    /// back by WriteSettings when that method is shown again.
    /// </summary>
    private readonly Dictionary<TaskKind, AutomationTask> settingsByMethod = new Dictionary<TaskKind, AutomationTask>();
    /// <summary>
    /// Methods whose fields were saved under the current category. Switching back to one keeps its
    /// message instead of applying the category's default again.
    /// </summary>
    private readonly HashSet<TaskKind> typedMethods = new HashSet<TaskKind>();
    /// <summary>
    /// The three watchers are built in CreateWatchers and disposed in OnClosed; testWatcher is also
    /// disposed on every method switch.
    /// </summary>
    private TimeoutWatcher<IdentifiedArgs> accountsWatcher;
    private TimeoutWatcher<Profile> profilesWatcher;
    private TimeoutWatcher<ProgressArgs> testWatcher;
    /// <summary>
    /// Working Route exposed through Connection; a new producer starts with a NoneEndpoint and an
    /// EmailTarget.
    /// </summary>
    private readonly Route connection;
    private readonly bool isEditing;
    /// <summary>
    /// Set by the caller or by the existing connection's options Variant; it disables saveLink and
    /// testButton and adds the restricted-mode status text.
    /// </summary>
    private readonly bool isRestricted;
    /// <summary>
    /// The method whose fields are on screen, which can differ from SelectedMethod during a
    /// selection change; ReadSettings, Validate and UpdatePanels go by this field, so it may only
    /// change after the old fields are saved.
    /// </summary>
    private TaskKind currentMethod;

    /// <summary>
    /// Each watcher gets the window's Dispatcher, subscribe and unsubscribe lambdas for one
    /// MessageHub event, and a success and an error callback that each end in UpdateState.
    /// </summary>
    private void CreateWatchers()
    {
      this.accountsWatcher = new TimeoutWatcher<IdentifiedArgs>(this.Dispatcher, h => MessageHub.Identified += h, h => MessageHub.Identified -= h, new Action<IdentifiedArgs>(this.OnAccountsReceived), new Action<string>(this.OnAccountsError), null, null);
      this.profilesWatcher = new TimeoutWatcher<Profile>(this.Dispatcher, h => MessageHub.Accepted += h, h => MessageHub.Accepted -= h, new Action<Profile>(this.OnProfilesReceived), new Action<string>(this.OnProfilesError), null, null);
      this.testWatcher = new TimeoutWatcher<ProgressArgs>(this.Dispatcher, h => MessageHub.Progress += h, h => MessageHub.Progress -= h, new Action<ProgressArgs>(this.OnTestResult), new Action<string>(this.OnTestError), null, null);
    }

    /// <summary>
    /// Shows a status line and, only when MessageHub is running, asks for a snapshot through
    /// accountsWatcher; the reply fills profileCombo in OnAccountsReceived.
    /// </summary>
    private void RefreshAccounts()
    {
      if (MessageHub.IsRunning)
      {
        this.errorText.Text = Strings.Localize("Ready to connect");
        // While this watcher runs, UpdateState disables resetLink and openDialogButton and hides
        // validationText.
        this.accountsWatcher.Start(new Action(MessageHub.SendSnapshot), 20);
      }
      else
        this.errorText.Text = Strings.Localize("Connecting...");
      this.UpdateState();
    }

    /// <summary>
    /// Runs from testButton and asks the service for profile entries; Apply comes before Start
    /// because RequestProfiles sends this.connection, which must hold the on-screen values.
    /// </summary>
    private void LoadProfiles()
    {
      // The enabled check repeats UpdateState's rules: no request running, not restricted, and
      // customBox able to submit with a stored password.
      if (!this.testButton.IsEnabled || !TryOpenHelp(GridColumn.BlockDate, 0))
        return;
      if (!MessageHub.IsRunning)
      {
        this.testResultText.Text = Strings.Localize("Authenticated access requirement missing");
        this.UpdateState();
        return;
      }
      this.testResultText.Text = Strings.Localize("Sending...");
      this.Apply();
      // While profilesWatcher runs, UpdateState disables the field grid, enabledCheck, okButton,
      // saveLink and testButton until OnProfilesReceived or OnProfilesError.
      this.profilesWatcher.Start(new Action(this.RequestProfiles), 60);
      this.UpdateState();
    }

    /// <summary>
    /// Runs from saveLink: after confirmation it applies the form and sends a test through
    /// RequestTest, whose reply is shown in footerText.
    /// </summary>
    private void SendTest()
    {
      if (!this.saveLink.IsEnabled || !TryOpenHelp(GridColumn.BlockDate, 0))
        return;
      if (!MessageHub.IsRunning)
      {
        this.footerText.Text = Strings.Localize("The service is not running");
        this.UpdateState();
        return;
      }
      // Any answer but Yes returns before Apply, so the connection stays as it was.
      if (MessageBoxResult.Yes != MessageBox.Show(this, Strings.Localize("Send test notification?"), this.Title, MessageBoxButton.YesNo, MessageBoxImage.Exclamation))
        return;
      this.Apply();
      this.footerText.Text = Strings.Localize("Sending test notification...");
      this.testWatcher.Start(new Action(this.RequestTest), 120);
      this.UpdateState();
    }

    /// <summary>
    /// Strips only leading and trailing CR, LF, tab and space, e.g. "  run x\r\n" becomes "run x";
    /// inner whitespace stays.
    /// </summary>
    private string CommandText => this.customBox.Password.Trim('\r', '\n', '\t', ' ');

    /// <summary>
    /// Non-null only when credentials are checked, usernameBox is not blank and domainBox is not
    /// empty; e.g. "a" and "b" give "a\" plus the localized label plus ",b". A domain of only
    /// spaces still counts, since that check is IsNullOrEmpty.
    /// </summary>
    private string CredentialsCaption => this.useCredentialsCheck.IsChecked.GetValueOrDefault() && !string.IsNullOrWhiteSpace(this.usernameBox.Text) && !string.IsNullOrEmpty(this.domainBox.Text) ? this.usernameBox.Text + "\\" + Strings.Localize("local credentials") + "," + this.domainBox.Text : null;

    /// <summary>
    /// Builds a new settings object from the controls of currentMethod, not the combo selection, so
    /// callers must run it before currentMethod changes; every TaskKind without its own case falls
    /// to ExecutionTask. For Email, an unselected account keeps the saved AccountName, and
    /// recipients are re-joined with plain commas after SplitComma.
    /// </summary>
    private AutomationTask ReadSettings()
    {
      switch (this.currentMethod)
      {
        case TaskKind.Email:
          return new EmailTarget()
          {
            AccountName = (this.profileCombo.SelectedItem is Credentials selectedAccount ? selectedAccount.Host : null) ?? ((EmailTarget) this.settingsByMethod[TaskKind.Email]).AccountName,
            Sender = this.displayNameBox.Text,
            Recipients = string.Join(",", StringExtensions.SplitComma(this.hostListBox.Text)),
            Subject = this.descriptionBox.Text,
            Message = this.notesBox.Text
          };
        case TaskKind.Account:
          return new CredentialLogEntry()
          {
            Address = this.usernameBox.Text,
            UseCredentials = this.useCredentialsCheck.IsChecked.GetValueOrDefault(),
            Username = this.domainBox.Text,
            Password = this.passwordBox.Password,
            Options = this.passwordBox.StateSnapshot,
            Message = this.commentBox.Text
          };
        case TaskKind.Remote:
          return new LabelTarget()
          {
            User = this.sshUserBox.Text,
            KeyPath = this.sshKeyPathBox.Text,
            Interval = this.sshKeyPicker.Value,
            UseAgent = this.sshAgentCheck.IsChecked.GetValueOrDefault()
          };
        case TaskKind.Service:
          return new AccountLogEntry()
          {
            Token = this.tokenBox.Password,
            Options = this.tokenBox.StateSnapshot
          };
        default:
          // Rule comes from the single LogEntryView selected in customProfileCombo, or null when
          // none is.
          return new ExecutionTask()
          {
            Rule = !(this.customProfileCombo.SelectedItem is LogEntryView selectedEntry) ? null : selectedEntry.Record,
            Command = this.CommandText,
            Options = this.customBox.StateSnapshot,
            Label = this.customNotesBox.Text
          };
      }
    }

    /// <summary>
    /// Pushes a settings object into its controls, choosing the branch by runtime type; a type with
    /// no case leaves the form as it is.
    /// </summary>
    private void WriteSettings(AutomationTask settings)
    {
      switch (settings)
      {
        case EmailTarget email:
          // Selects the account whose Host equals the saved name; if the list lacks it, the
          // selection becomes null and later reads fall back on the saved name.
          this.profileCombo.SelectedItem = this.profileCombo.Items.Cast<Credentials>().FirstOrDefault(x => x.Host == email.AccountName);
          this.displayNameBox.Text = email.Sender;
          this.hostListBox.Text = email.Recipients;
          this.descriptionBox.Text = email.Subject;
          this.notesBox.Text = email.Message;
          break;
        case CredentialLogEntry entry:
          this.usernameBox.Text = entry.Address;
          this.useCredentialsCheck.IsChecked = new bool?(entry.UseCredentials);
          this.domainBox.Text = entry.Username;
          // The caption is rebuilt from the texts just written, before ApplyState.
          this.passwordBox.AccountName = this.CredentialsCaption;
          this.passwordBox.ApplyState(entry.Password, entry.Options);
          this.commentBox.Text = entry.Message;
          break;
        case LabelTarget target:
          this.sshUserBox.Text = target.User;
          this.sshKeyPathBox.Text = target.KeyPath;
          this.sshKeyPicker.Value = target.Interval;
          this.sshAgentCheck.IsChecked = new bool?(target.UseAgent);
          break;
        case AccountLogEntry account:
          // tokenBox always gets this fixed account name, unlike passwordBox and customBox, whose
          // names follow the form.
          this.tokenBox.AccountName = "$LSA$Service$";
          this.tokenBox.ApplyState(account.Token, account.Options);
          break;
        case ExecutionTask task:
          // The combo holds only the saved rule until OnProfilesReceived supplies the full list;
          // with no rule the list is empty and index -1 clears the selection.
          this.customProfileCombo.ItemsSource = task.Rule == null ? Array.Empty<LogEntryView>() : new LogEntryView[1]
          {
            new LogEntryView(task.Rule)
          };
          this.customProfileCombo.SelectedIndex = this.customProfileCombo.Items.Count > 0 ? 0 : -1;
          this.customBox.AccountName = this.customProfileCombo.SelectedItem?.ToString();
          this.customBox.ApplyState(task.Command, task.Options);
          this.customNotesBox.Text = task.Label;
          break;
      }
    }

    /// <summary>
    /// Returns null when the current method's fields pass, else the message shown in statusText.
    /// strict also demands a stored password in the secret boxes; UpdateState passes the
    /// enabledCheck state for okButton and true for saveLink.
    /// </summary>
    private string Validate(bool strict)
    {
      string str = Strings.Localize("Please fill in all required fields");
      switch (this.currentMethod)
      {
        case TaskKind.Email:
          // All five Email fields are required, then sender and recipients must both pass the
          // email-list check.
          if (this.profileCombo.SelectedItem == null || string.IsNullOrEmpty(this.displayNameBox.Text) || string.IsNullOrEmpty(this.hostListBox.Text) || string.IsNullOrEmpty(this.descriptionBox.Text) || string.IsNullOrEmpty(this.notesBox.Text))
            return str;
          return !EmailValidation.IsValidEmailList(this.displayNameBox.Text) || !EmailValidation.IsValidEmailList(this.hostListBox.Text) ? Strings.Localize("Invalid domain or user name") : null;
        case TaskKind.Account:
          // Passes when passwordBox can submit and an address is set, and either credentials are
          // off or a username is set and, in strict mode, a password is stored; e.g. credentials
          // off with an address passes even when strict.
          if (this.passwordBox.CanSubmit && !string.IsNullOrEmpty(this.usernameBox.Text) && (!this.useCredentialsCheck.IsChecked.GetValueOrDefault() || !string.IsNullOrEmpty(this.domainBox.Text) && (!strict || this.passwordBox.HasStoredPassword)))
            return null;
          return str;
        case TaskKind.Remote:
          return string.IsNullOrEmpty(this.sshUserBox.Text) ? str : null;
        case TaskKind.Service:
          return this.tokenBox.CanSubmit && (!strict || this.tokenBox.HasStoredPassword) ? null : str;
        default:
          // Besides the box checks, a profile must be selected and customNotesBox must hold text.
          return this.customBox.CanSubmit && (!strict || this.customBox.HasStoredPassword) && this.customProfileCombo.SelectedItem != null && !string.IsNullOrEmpty(this.customNotesBox.Text) ? null : str;
      }
    }

    /// <summary>
    /// Called after nearly every change; apart from possibly clearing passwordBox it only sets
    /// control properties, so it can run any number of times.
    /// </summary>
    private void UpdateState()
    {
      this.passwordBox.AccountName = this.CredentialsCaption;
      this.customBox.AccountName = this.customProfileCombo.SelectedItem?.ToString();
      // With credentials off, a locked password that isn't stored is cleared unless its snapshot
      // Kind is 2; this runs before credentialsPanel's enabling, which reads the lock again.
      if (!this.useCredentialsCheck.IsChecked.GetValueOrDefault() && this.passwordBox.IsPasswordLocked && !this.passwordBox.HasStoredPassword && this.passwordBox.StateSnapshot.Kind != 2)
        this.passwordBox.ClearPassword();
      // The panel stays enabled while the password box is locked, even with credentials off.
      this.credentialsPanel.IsEnabled = this.useCredentialsCheck.IsChecked.GetValueOrDefault() || this.passwordBox.IsPasswordLocked;
      // The agent option works only with a positive sshKeyPicker value; 0 disables it.
      this.sshAgentCheck.IsEnabled = this.sshKeyPicker.Value > 0;
      bool flag = this.profilesWatcher.IsRunning || this.testWatcher.IsRunning;
      this.mainFieldsGrid.IsEnabled = !flag;
      this.enabledCheck.IsEnabled = !flag;
      // Validation for OK is strict only when the producer is enabled, so a disabled producer can
      // be saved without stored passwords.
      string str = this.Validate(this.enabledCheck.IsChecked.GetValueOrDefault());
      this.okButton.IsEnabled = str == null && !flag;
      this.saveLink.IsEnabled = !flag && !this.isRestricted && this.Validate(true) == null;
      // Depends only on customBox, whatever method is shown.
      this.testButton.IsEnabled = !flag && !this.isRestricted && this.customBox.CanSubmit && this.customBox.HasStoredPassword;
      // These two depend only on accountsWatcher, not on the busy flag.
      this.resetLink.IsEnabled = this.openDialogButton.IsEnabled = !this.accountsWatcher.IsRunning;
      bool hasError = !string.IsNullOrEmpty(this.errorText.Text);
      this.errorText.Visibility = hasError ? Visibility.Visible : Visibility.Collapsed;
      this.validationText.Visibility = hasError && !this.accountsWatcher.IsRunning ? Visibility.Visible : Visibility.Collapsed;
      this.testResultText.Visibility = string.IsNullOrEmpty(this.testResultText.Text) ? Visibility.Collapsed : Visibility.Visible;
      // A validation message takes precedence over the restricted-mode note; with neither,
      // statusText is emptied and collapsed below.
      this.statusText.Text = str ?? (this.isRestricted ? Strings.Localize("Running in Safe Mode") : null);
      this.statusText.Visibility = string.IsNullOrEmpty(this.statusText.Text) ? Visibility.Collapsed : Visibility.Visible;
      this.footerText.Visibility = string.IsNullOrEmpty(this.footerText.Text) ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// A null connection means a new producer. Fields are set before InitializeComponent; watchers
    /// must exist before InitializeState because UpdateState reads their IsRunning; events are
    /// attached last so the setup's combo and text changes fire no handlers.
    /// </summary>
    public ConnectionEditorWindow(Route connection, bool restricted = false)
    {
      this.isEditing = connection != null;
      // A null Options on the connection counts as neither Variant.
      this.isRestricted = restricted || connection != null && (connection.Extra.Options?.Variant == 1 || connection.Extra.Options?.Variant == 2);
      this.connection = !this.isEditing ? new Route() { Endpoint = new NoneEndpoint(), Extra = new EmailTarget() } : Route.Parse(connection.ToXml());
      this.InitializeComponent();
      this.CreateWatchers();
      this.InitializeState();
      this.AttachEvents();
    }

    /// <summary>
    /// Holds the form's values only after Apply ran, from OK or from the profile or test actions.
    /// </summary>
    public Route Connection => this.connection;

    protected override string Subtitle => "BatGui";

    protected override string NavigationUrl => !this.isEditing ? AppResources.HelpPages.NewChannel : AppResources.HelpPages.EditChannel;

    /// <summary>
    /// Falls back to AlertKind.Other when nothing is selected; SelectedMethod likewise falls back
    /// to TaskKind.Other.
    /// </summary>
    private AlertKind SelectedAlertKind => !(this.categoryCombo.SelectedItem is EventKindLabel selectedItem) ? AlertKind.Other : selectedItem.Type;

    private TaskKind SelectedMethod => !(this.methodCombo.SelectedItem is ReasonLabel selectedItem) ? TaskKind.Other : selectedItem.Type;

    /// <summary>
    /// Fills both dictionaries with defaults, puts the connection's own endpoint and settings in
    /// their slots, selects matching combo items and writes the settings into the controls.
    /// </summary>
    private void InitializeState()
    {
      Rect workArea = SystemParameters.WorkArea;
      // First cap from the primary work area; FitToScreen later replaces it with the window's own
      // monitor.
      this.MaxHeight = workArea.Height;
      this.Title = Strings.Localize(this.isEditing ? "Edit producer" : "Add producer");
      this.titleText.Text = this.Title;
      this.titleAccess.Text = Strings.Localize(this.isEditing ? "Please review the setup and click OK to apply the changes" : "Please set up the new producer and click OK to create it");
      this.subtitleText.Text = Strings.Localize("All fields are optional");
      this.headerImage.Source = this.isEditing ? this.editLogoImage.Source : this.newLogoImage.Source;
      AlertKind[] alertKinds = AuthTypeNames.Instance.Keys;
      for (int index = 0; index < alertKinds.Length; ++index)
      {
        AlertKind key = alertKinds[index];
        this.endpoints.Add(key, Endpoint2.Create(key, null));
      }
      TaskKind[] methods = TaskDisplayNames.Instance.Keys;
      for (int index = 0; index < methods.Length; ++index)
      {
        TaskKind key = methods[index];
        this.settingsByMethod.Add(key, AutomationTask.Create(key));
      }
      // The indexer replaces the default entry for this type, or adds one if the type wasn't among
      // the keys.
      this.endpoints[this.connection.Endpoint.Type] = this.connection.Endpoint;
      this.settingsByMethod[this.connection.Extra.Type] = this.connection.Extra;
      this.enabledCheck.IsChecked = new bool?(this.connection.Enabled);
      this.categoryCombo.ItemsSource = AuthTypeNames.Instance.Keys.Select(x => new EventKindLabel(x)).ToArray();
      this.categoryCombo.SelectedItem = this.categoryCombo.Items.Cast<EventKindLabel>().FirstOrDefault(this.IsCurrentAlertKind);
      // FillMethods selects index 0 first; the next line then selects the connection's method, or
      // null if that method isn't offered for the category.
      this.FillMethods();
      this.methodCombo.SelectedItem = this.methodCombo.Items.Cast<ReasonLabel>().FirstOrDefault(this.IsCurrentMethod);
      // Taken from the connection, not the combo, so WriteSettings below fills the panel for the
      // stored settings type.
      this.currentMethod = this.connection.Extra.Type;
      // Only new producers get the category's default message; edited ones keep their own.
      if (!this.isEditing)
        MessageFormatter.ApplyMessage(this.connection.Extra, this.SelectedAlertKind);
      this.sshKeyPicker.Maximum = 2147483;
      this.WriteSettings(this.connection.Extra);
      this.UpdatePanels();
      this.UpdateState();
    }

    /// <summary>
    /// mainFieldsGrid catches the bubbling TextChanged and PasswordChanged events of every box
    /// inside it, so single boxes need no handlers for these.
    /// </summary>
    private void AttachEvents()
    {
      this.Loaded += new RoutedEventHandler(this.OnLoaded);
      this.Closed += new EventHandler(this.OnClosed);
      this.categoryCombo.SelectionChanged += new SelectionChangedEventHandler(this.OnCategoryChanged);
      this.methodCombo.SelectionChanged += new SelectionChangedEventHandler(this.OnMethodChanged);
      this.rootGrid.SizeChanged += new SizeChangedEventHandler(this.OnRootSizeChanged);
      this.footerText.SizeChanged += new SizeChangedEventHandler(this.OnFooterSizeChanged);
      this.mainFieldsGrid.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(this.OnTextChanged));
      this.mainFieldsGrid.AddHandler(PasswordBox.PasswordChangedEvent, new RoutedEventHandler(this.OnPasswordChanged));
      this.passwordBox.StateChanged += new EventHandler(this.OnPasswordStateChanged);
      this.tokenBox.StateChanged += new EventHandler(this.OnTokenStateChanged);
      this.customBox.StateChanged += new EventHandler(this.OnCustomStateChanged);
      this.useCredentialsCheck.Checked += new RoutedEventHandler(this.OnCredentialsChecked);
      this.useCredentialsCheck.Unchecked += new RoutedEventHandler(this.OnCredentialsUnchecked);
      this.enabledCheck.Checked += new RoutedEventHandler(this.OnEnabledChecked);
      this.enabledCheck.Unchecked += new RoutedEventHandler(this.OnEnabledUnchecked);
      this.profileCombo.SelectionChanged += new SelectionChangedEventHandler(this.OnAccountSelected);
      this.customProfileCombo.SelectionChanged += new SelectionChangedEventHandler(this.OnProfileSelected);
      this.editDetailsLink.Click += new RoutedEventHandler(this.OnEditDetailsClick);
      this.copyLink.Click += new RoutedEventHandler(this.OnCopyClick);
      this.generateLink.Click += new RoutedEventHandler(this.OnGenerateClick);
      this.openDialogButton.Click += new RoutedEventHandler(this.OnOpenDialogClick);
      this.resetLink.Click += new RoutedEventHandler(this.OnResetClick);
      this.testButton.Click += new RoutedEventHandler(this.OnTestClick);
      this.saveLink.Click += new RoutedEventHandler(this.OnSaveClick);
      this.okButton.Click += new RoutedEventHandler(this.OnOkClick);
    }

    /// <summary>
    /// Offers only methods allowed for the selected category and selects the first, which raises
    /// SelectionChanged while a handler is attached.
    /// </summary>
    private void FillMethods()
    {
      this.methodCombo.ItemsSource = TaskDisplayNames.Instance.Keys.Where(this.IsMethodAvailable).Select(x => new ReasonLabel(x)).ToArray();
      this.methodCombo.SelectedIndex = 0;
    }

    /// <summary>
    /// A null selection, as while ItemsSource is replaced, is ignored; otherwise the outgoing
    /// fields are saved under currentMethod and that method is marked as typed.
    /// </summary>
    private void OnMethodChanged(object sender, SelectionChangedEventArgs e)
    {
      if (this.methodCombo.SelectedItem == null)
        return;
      this.settingsByMethod[this.currentMethod] = this.ReadSettings();
      this.typedMethods.Add(this.currentMethod);
      this.SwitchMethod();
    }

    /// <summary>
    /// Disposes testWatcher and clears the old test status, moves currentMethod to the selection,
    /// applies the category's default message only to methods not yet typed, then refreshes the
    /// form.
    /// </summary>
    private void SwitchMethod()
    {
      this.testWatcher.Dispose();
      this.footerText.Text = string.Empty;
      this.currentMethod = this.SelectedMethod;
      AutomationTask settings = this.settingsByMethod[this.currentMethod];
      if (!this.typedMethods.Contains(this.currentMethod))
        MessageFormatter.ApplyMessage(settings, this.SelectedAlertKind);
      this.WriteSettings(settings);
      this.UpdatePanels();
      this.UpdateState();
    }

    /// <summary>
    /// Collapses all five groups, then shows the one for currentMethod, so exactly one is visible.
    /// </summary>
    private void UpdatePanels()
    {
      this.newPanel.Visibility = this.usernamePanel.Visibility = this.sshGroup.Visibility = this.tokenGroup.Visibility = this.customGroup.Visibility = Visibility.Collapsed;
      switch (this.currentMethod)
      {
        case TaskKind.Email:
          this.newPanel.Visibility = Visibility.Visible;
          break;
        case TaskKind.Account:
          this.usernamePanel.Visibility = Visibility.Visible;
          break;
        case TaskKind.Remote:
          this.sshGroup.Visibility = Visibility.Visible;
          break;
        case TaskKind.Service:
          this.tokenGroup.Visibility = Visibility.Visible;
          break;
        default:
          this.customGroup.Visibility = Visibility.Visible;
          break;
      }
      // The warning shows only when the selected category's endpoint options report settings.
      this.warningText.Visibility = !this.endpoints[this.SelectedAlertKind].Options.HasSettings ? Visibility.Collapsed : Visibility.Visible;
      this.kindInfoText.Text = Strings.Localize("Enable and configure the producer to send notifications through") + " " + MessageFormatter.GetTagList(this.SelectedAlertKind);
      this.kindInfoText.Visibility = this.currentMethod == TaskKind.Remote ? Visibility.Visible : Visibility.Collapsed;
      // MinHeight is reset and the refit waits for Loaded priority, after the new panel's layout;
      // before the window is loaded OnLoaded does the first fit.
      this.MinHeight = 0.0;
      this.contentScroller.ScrollToTop();
      if (!this.IsLoaded)
        return;
      this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(this.FitAfterPanelChange));
    }

    /// <summary>
    /// Converts the monitor's working area from device pixels to WPF units, caps MaxHeight to it
    /// and fits to rootGrid. Without reset it stops unless the window grew; then Top is clamped so
    /// the window stays on the area, e.g. area 0 to 1000, height 400 and Top 700 give Top 600.
    /// </summary>
    private void FitToScreen(bool reset = false)
    {
      // Skipped before load, when no window handle or presentation source is available, and when
      // the window is maximized or minimized.
      if (!this.IsLoaded || this.WindowState != WindowState.Normal)
        return;
      System.Drawing.Rectangle workingArea = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle).WorkingArea;
      Matrix matrix = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice;
      Rect rect = new Rect(matrix.Transform(new Point(workingArea.Left, workingArea.Top)), matrix.Transform(new Point(workingArea.Right, workingArea.Bottom)));
      double height = this.Height;
      this.MaxHeight = rect.Height;
      FitToElement(this.rootGrid);
      if (!reset && this.Height <= height)
        return;
      if (reset)
      {
        // Manual sizing is needed so the Height set below at MinHeight is kept.
        this.SizeToContent = SizeToContent.Manual;
        this.Height = this.MinHeight;
      }
      this.Top = Math.Max(rect.Top, Math.Min(this.Top, rect.Bottom - this.Height));
    }

    /// <summary>
    /// Copies the selected category's endpoint, the enabled flag and freshly read settings for
    /// currentMethod into connection; the other methods' saved settings are not carried over.
    /// </summary>
    private void Apply()
    {
      this.connection.Endpoint = this.endpoints[this.SelectedAlertKind];
      this.connection.Enabled = this.enabledCheck.IsChecked.GetValueOrDefault();
      this.connection.Extra = this.ReadSettings();
    }

    /// <summary>
    /// EncodedOptions is changed on the object itself, while ProtocolOptions is replaced by the
    /// dialog's CurrentOptions; cancelling keeps either, and other option types do nothing.
    /// </summary>
    private void EditOptions()
    {
      switch (this.endpoints[this.SelectedAlertKind].Options)
      {
        case EncodedOptions encoded:
          TextPromptDialog prompt = new TextPromptDialog(encoded.Password, true);
          if (!prompt.ShowDialog().GetValueOrDefault())
            break;
          encoded.Password = prompt.Value;
          break;
        case ProtocolOptions protocol:
          ProtocolRulesDialog rulesDialog = new ProtocolRulesDialog(protocol);
          if (!rulesDialog.ShowDialog().GetValueOrDefault())
            break;
          this.endpoints[this.SelectedAlertKind].Options = rulesDialog.CurrentOptions;
          break;
      }
    }

    /// <summary>
    /// Keeps the chosen account by Host across the refill, taking the current selection first and
    /// the saved Email setting second; null Configs gives an empty list.
    /// </summary>
    private void OnAccountsReceived(IdentifiedArgs args)
    {
      string name = (this.profileCombo.SelectedItem is Credentials selectedAccount ? selectedAccount.Host : null) ?? ((EmailTarget) this.settingsByMethod[TaskKind.Email]).AccountName;
      this.profileCombo.ItemsSource = args.Configs ?? Array.Empty<Credentials>();
      this.profileCombo.SelectedItem = this.profileCombo.Items.Cast<Credentials>().FirstOrDefault(x => x.Host == name);
      this.errorText.Text = string.Empty;
      this.UpdateState();
    }

    private void OnAccountsError(string message)
    {
      this.errorText.Text = message;
      this.UpdateState();
    }

    /// <summary>
    /// Keeps the selected entry by Key if the new list has it, else takes the first; an empty or
    /// null list leaves the combo unchanged.
    /// </summary>
    private void OnProfilesReceived(Profile profile)
    {
      string id = !(this.customProfileCombo.SelectedItem is LogEntryView selectedEntry) ? null : selectedEntry.Record.Key;
      if (profile.Entries != null && profile.Entries.Length != 0)
      {
        LogEntryView[] array = profile.Entries.Select(x => new LogEntryView(x)).ToArray();
        this.customProfileCombo.ItemsSource = array;
        this.customProfileCombo.SelectedItem = array.FirstOrDefault(x => x.Record.Key == id) ?? array[0];
      }
      // A payload error wins; with none, the text is empty when entries arrived and a hint when
      // none did.
      this.testResultText.Text = !profile.HasNoPayload ? ErrorText.GetMessage(profile.Payload) : (profile.Entries != null && profile.Entries.Length != 0 ? "" : Strings.Localize("Service uses the system or monitored device time, which needs to match to access Teams"));
      this.UpdateState();
    }

    private void OnProfilesError(string message)
    {
      this.testResultText.Text = message;
      this.UpdateState();
    }

    private void OnTestResult(ProgressArgs result)
    {
      this.footerText.Text = ErrorText.GetStatusMessage(result.Task);
      this.UpdateState();
    }

    private void OnTestError(string message)
    {
      this.footerText.Text = message;
      this.UpdateState();
    }

    /// <summary>
    /// Sends the connection as last applied, which is why LoadProfiles calls Apply before starting
    /// the watcher.
    /// </summary>
    private void RequestProfiles() => MessageHub.SendRuleRemoval(this.connection);

    private void RequestTest() => MessageHub.SendRule(this.connection);

    private bool IsCurrentAlertKind(EventKindLabel label) => label.Type == this.connection.Endpoint.Type;

    private bool IsCurrentMethod(ReasonLabel label) => label.Type == this.connection.Extra.Type;

    /// <summary>
    /// Requests the account list on load and defers the first resetting fit to Loaded priority so
    /// sizes are measured.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      this.RefreshAccounts();
      this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(this.FitOnLoad));
    }

    private void FitOnLoad() => this.FitToScreen(true);

    /// <summary>
    /// Without reset a root size change only moves the window when it grew.
    /// </summary>
    private void OnRootSizeChanged(object sender, SizeChangedEventArgs e) => this.FitToScreen(false);

    private void OnFooterSizeChanged(object sender, SizeChangedEventArgs e)
    {
      this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(this.FitAfterFooterChange));
    }

    private void FitAfterFooterChange() => this.FitToScreen(false);

    /// <summary>
    /// The watchers are disposed when the window closes.
    /// </summary>
    private void OnClosed(object sender, EventArgs e)
    {
      this.accountsWatcher.Dispose();
      this.profilesWatcher.Dispose();
      this.testWatcher.Dispose();
    }

    /// <summary>
    /// Saves the fields first, since currentMethod still names what is on screen. The handler is
    /// removed around FillMethods so its forced index 0 neither saves into the wrong slot nor marks
    /// a method typed, and finally puts it back even if FillMethods throws.
    /// </summary>
    private void OnCategoryChanged(object sender, SelectionChangedEventArgs e)
    {
      this.settingsByMethod[this.currentMethod] = this.ReadSettings();
      this.methodCombo.SelectionChanged -= new SelectionChangedEventHandler(this.OnMethodChanged);
      try
      {
        this.FillMethods();
      }
      finally
      {
        this.methodCombo.SelectionChanged += new SelectionChangedEventHandler(this.OnMethodChanged);
      }
      // Every method's message belongs to the old category now. The switch is made once, by hand,
      // after the method list matches the new category.
      this.typedMethods.Clear();
      this.SwitchMethod();
    }

    private void OnTextChanged(object sender, TextChangedEventArgs e) => this.UpdateState();

    private void OnPasswordChanged(object sender, RoutedEventArgs e) => this.UpdateState();

    private void OnPasswordStateChanged(object sender, EventArgs e) => this.UpdateState();

    private void OnTokenStateChanged(object sender, EventArgs e) => this.UpdateState();

    private void OnCustomStateChanged(object sender, EventArgs e) => this.UpdateState();

    private void OnEnabledChecked(object sender, RoutedEventArgs e) => this.UpdateState();

    private void OnEnabledUnchecked(object sender, RoutedEventArgs e) => this.UpdateState();

    private void OnCredentialsChecked(object sender, RoutedEventArgs e) => this.UpdateState();

    private void OnCredentialsUnchecked(object sender, RoutedEventArgs e) => this.UpdateState();

    private void OnAccountSelected(object sender, SelectionChangedEventArgs e) => this.UpdateState();

    private void OnProfileSelected(object sender, SelectionChangedEventArgs e) => this.UpdateState();

    private void OnEditDetailsClick(object sender, RoutedEventArgs e) => this.EditOptions();

    /// <summary>
    /// Copy and generate both write into commentBox, differing only in BuildPayload's flag.
    /// </summary>
    private void OnCopyClick(object sender, RoutedEventArgs e) => this.commentBox.Text = MessageFormatter.BuildPayload(this.SelectedAlertKind, true);

    private void OnGenerateClick(object sender, RoutedEventArgs e) => this.commentBox.Text = MessageFormatter.BuildPayload(this.SelectedAlertKind, false);

    /// <summary>
    /// The list is reloaded only when the accounts window returns true.
    /// </summary>
    private void OnOpenDialogClick(object sender, RoutedEventArgs e)
    {
      if (!new AccountsWindow(true).ShowDialog().GetValueOrDefault())
        return;
      this.RefreshAccounts();
    }

    private void OnResetClick(object sender, RoutedEventArgs e) => this.RefreshAccounts();

    private void OnTestClick(object sender, RoutedEventArgs e) => this.LoadProfiles();

    private void OnSaveClick(object sender, RoutedEventArgs e) => this.SendTest();

    /// <summary>
    /// Rechecks the button state, then applies the form before closing with a true result.
    /// </summary>
    private void OnOkClick(object sender, RoutedEventArgs e)
    {
      if (!this.okButton.IsEnabled)
        return;
      this.Apply();
      this.CloseWithResult(true);
    }

    /// <summary>
    /// Service is offered only for the Windows category; every other method is always offered.
    /// </summary>
    private bool IsMethodAvailable(TaskKind method) => method != TaskKind.Service || this.SelectedAlertKind == AlertKind.Windows;

    private void FitAfterPanelChange() => this.FitToScreen(true);
  }
}

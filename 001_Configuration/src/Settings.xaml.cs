/*
 * Shows a settings window over a SettingsProfile and the shared AppSettings2 instance. Loading
 * copies each stored value into its control, and saving copies the controls back. The storage,
 * rules and language values are edited in child dialogs and held in fields until Save. Checkbox,
 * combo and password-box events only enable or disable panels and the Save button. Nothing is
 * written back unless Save is clicked while MessageHub.IsRunning is true.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Configuration
{
    internal sealed partial class OptionsWindow3 : BaseDialog
    {
        /// <summary>
        /// Profile passed in by the caller; it is written to in place on save rather than replaced.
        /// </summary>
        private readonly SettingsProfile settings;

        /// <summary>
        /// Working copies changed by the child dialogs. They reach the profile only in
        /// SaveSettings, so closing without saving discards those edits.
        /// </summary>
        private ValueSet storage;
        private ProxyList rules;
        private string language;

        public OptionsWindow3(SettingsProfile profile)
        {
            InitializeComponent();

            settings = profile;

            // Loading must come after InitializeComponent because it fills the named controls.
            // Events are bound after loading, so setting SelectedIndex during the load does not
            // run the handlers. InitializeState refreshes the panel states directly instead.
            InitializeState();
            BindEvents();
        }

        protected override string Subtitle
        {
            get { return StringDecoder.dna(21026); }
        }

        private void InitializeState()
        {
            LoadSettings();

            // These read control values, so they must run after LoadSettings.
            UpdateConnectionState();
            UpdateScriptState();

            SaveButton.IsEnabled = PasswordBox.CanSubmit;
            ProxySection.IsEnabled = ProxyEnabledCheck.IsChecked.GetValueOrDefault();
        }

        private void BindEvents()
        {
            SaveButton.Click += SaveButton_Click;
            EditExclusionsLink.Click += EditExclusionsLink_Click;
            EditAllowListLink.Click += EditAllowListLink_Click;
            ConnectionModeCombo.SelectionChanged += ConnectionModeCombo_SelectionChanged;
            SaveLoginCheck.Click += SaveLoginCheck_Click;
            PasswordBox.StateChanged += PasswordBox_StateChanged;
            ScriptEnabledCheck.Click += ScriptEnabledCheck_Click;
            OpenLogFolderLink.Click += OpenLogFolderLink_Click;
            EditScriptLink.Click += EditScriptLink_Click;
            ProxyEnabledCheck.Click += ProxyEnabledCheck_Click;
            ProxySection.HelpRequested += ProxySection_HelpRequested;
        }

        private void LoadSettings()
        {
            EnableGuardCheck.IsChecked = settings.Secure.BoolValue;

            PrimaryAddressBox.Value = settings.Retries.IntValue;
            SecondaryAddressBox.Value = settings.DefaultHours.IntValue;
            TertiaryAddressBox.Value = settings.Verbosity.IntValue;

            storage = settings.Storage;
            rules = settings.Rules;

            NotifyOnBlockCheck.IsChecked = settings.Culture.BoolValue;

            var policy = settings.Output;

            ProxyEnabledCheck.IsChecked = policy.Enabled;
            ProxySection.Policy = policy;

            AuditCheck.IsChecked = AppSettings2.Instance.VerboseSetting.BoolValue;
            BlockListCheck.IsChecked = AppSettings2.Instance.ElevatedSetting.BoolValue;
            NoticeCheck.IsChecked = AppSettings2.Instance.SilentSetting.BoolValue;

            int retryLimit = AppSettings2.Instance.RetryLimit;
            // Maps the stored value to a combo position: 0 gives index 1, 1 gives index 2, and any
            // other value gives index 0. For example, a stored 2 or 5 both show index 0.
            RetryLimitCombo.SelectedIndex = retryLimit == 0 ? 1 : retryLimit == 1 ? 2 : 0;

            var connection = settings.Behavior;

            // The combo index is the numeric value of the Kind enum; SaveSettings casts it back
            // the same way.
            ConnectionModeCombo.SelectedIndex = (int)connection.Kind;

            AddressBox.Text = connection.Address;
            TargetListBox.Value = connection.Port;
            SaveLoginCheck.IsChecked = connection.IsEnabled;
            UsernameBox.Text = connection.Username;
            // The password and its extra state are handed to the box together, and its CanSubmit
            // later depends on them.
            PasswordBox.ApplyState(connection.Password, connection.ExtraConfig);
            DomainBox.Text = connection.Domain;

            var options = settings.Locale;

            PolicyCombo.SelectedIndex = options.Mode;
            RequireSecureCheck.IsChecked = options.AutoStart;
            ScriptEnabledCheck.IsChecked = options.CheckUpdates;
            ScriptPathBox.Value = options.TimeoutSeconds;
            DebugCheck.IsChecked = options.Verbose;
            language = options.Language;
        }

        private void SaveSettings()
        {
            settings.Secure.BoolValue = EnableGuardCheck.IsChecked.GetValueOrDefault();

            settings.Retries.IntValue = PrimaryAddressBox.Value;
            settings.DefaultHours.IntValue = SecondaryAddressBox.Value;
            settings.Verbosity.IntValue = TertiaryAddressBox.Value;

            settings.Storage = storage;
            settings.Rules = rules;

            settings.Culture.BoolValue = NotifyOnBlockCheck.IsChecked.GetValueOrDefault();

            // Reads back the policy object given to ProxySection at load, with any edits made
            // there.
            var policy = ProxySection.Policy;

            policy.Enabled = ProxyEnabledCheck.IsChecked.GetValueOrDefault();
            // Saving always clears EnableAudit, whatever value it was loaded with.
            policy.EnableAudit = false;
            settings.Output = policy;

            settings.Behavior = new ConnectionSettings
            {
                Kind = (UpdateMode)ConnectionModeCombo.SelectedIndex,
                Address = AddressBox.Text.Trim(),
                Port = TargetListBox.Value,
                IsEnabled = SaveLoginCheck.IsChecked.GetValueOrDefault(),
                Username = UsernameBox.Text,
                Password = PasswordBox.Password,
                ExtraConfig = PasswordBox.StateSnapshot,
                Domain = DomainBox.Text
            };

            settings.Locale = new AppOptions
            {
                Mode = PolicyCombo.SelectedIndex,
                AutoStart = RequireSecureCheck.IsChecked.GetValueOrDefault(),
                CheckUpdates = ScriptEnabledCheck.IsChecked.GetValueOrDefault(),
                TimeoutSeconds = ScriptPathBox.Value,
                Verbose = DebugCheck.IsChecked.GetValueOrDefault(),
                Language = language
            };

            AppSettings2.Instance.VerboseSetting.BoolValue = AuditCheck.IsChecked.GetValueOrDefault();
            AppSettings2.Instance.ElevatedSetting.BoolValue = BlockListCheck.IsChecked.GetValueOrDefault();
            AppSettings2.Instance.SilentSetting.BoolValue = NoticeCheck.IsChecked.GetValueOrDefault();

            int index = RetryLimitCombo.SelectedIndex;
            // Inverse of the load mapping: index 1 saves 0, index 2 saves 1, and anything else
            // saves 2. A stored 5 therefore comes back as 2 after a save.
            AppSettings2.Instance.RetryLimit = index == 1 ? 0 : index == 2 ? 1 : 2;

            // Only the AppSettings2 instance is saved here; the profile's fields are only
            // assigned.
            AppSettings2.Instance.Save();
        }

        private void UpdateConnectionState()
        {
            // Credentials are editable only when the third connection mode (index 2) is selected.
            CredentialsPanel.IsEnabled = 2 == ConnectionModeCombo.SelectedIndex;
            LoginPanel.IsEnabled = SaveLoginCheck.IsChecked.GetValueOrDefault();
        }

        private void UpdateScriptState()
        {
            ScriptPanel.IsEnabled = ScriptEnabledCheck.IsChecked.GetValueOrDefault();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // When the hub is not running, a warning is shown and the window stays open with
            // nothing saved.
            if ( !MessageHub.IsRunning )
            {
                MessageBox.Show(this,
                                rdpguard_ui.Strings.Localize(StringDecoder.dna(20787)),
                                Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                SaveSettings();
                this.CloseWithResult(true);
            }
        }

        private void EditExclusionsLink_Click(object sender, RoutedEventArgs e)
        {
            ConnectionDialog form = new ConnectionDialog(storage);

            // The working copy is replaced only when the child dialog returns true.
            if ( form.ShowDialog() == true ) storage = form.CurrentOptions;
        }

        private void EditAllowListLink_Click(object sender, RoutedEventArgs e)
        {
            // Passes the current, possibly unsaved, values from the three number boxes rather than
            // the stored ones.
            RuleListWindow form = new RuleListWindow(rules, PrimaryAddressBox.Value, SecondaryAddressBox.Value, TertiaryAddressBox.Value);

            if ( form.ShowDialog() != true ) return;

            rules = form.Rules;
        }

        private void EditScriptLink_Click(object sender, RoutedEventArgs e)
        {
            // The false flag selects the dialog's non-App subtitle, link and default description.
            TextPromptDialog form = new TextPromptDialog(language, false);

            if ( form.ShowDialog() == true ) language = form.Value;
        }

        private void ConnectionModeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateConnectionState();
        }

        private void SaveLoginCheck_Click(object sender, RoutedEventArgs e)
        {
            UpdateConnectionState();
        }

        private void PasswordBox_StateChanged(object sender, EventArgs e)
        {
            SaveButton.IsEnabled = PasswordBox.CanSubmit;
        }

        private void ScriptEnabledCheck_Click(object sender, RoutedEventArgs e)
        {
            UpdateScriptState();
        }

        private void OpenLogFolderLink_Click(object sender, RoutedEventArgs e)
        {
            // Builds a folder path under the machine-wide application data folder from two decoded
            // name segments.
            OpenLink(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), StringDecoder.dna(20559), StringDecoder.dna(20310)));
        }

        private void ProxyEnabledCheck_Click(object sender, RoutedEventArgs e)
        {
            ProxySection.IsEnabled = ProxyEnabledCheck.IsChecked.GetValueOrDefault();
        }

        private void ProxySection_HelpRequested(object sender, EventArgs e)
        {
            OpenLink(AppResources.i.ty);
        }
    }
}

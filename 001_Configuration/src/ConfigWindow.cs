/*
 * A modal settings dialog that edits its own EnabledSetting, built from the caller's settings and
 * exposed through Config. The constructor wires event handlers and then loads the controls from
 * that object. Every checkbox or radio change reruns UpdateControlStates, which enables or
 * disables controls from the current ticks. Apply checks and writes the values back, then closes
 * with a true result. The options panel and most of the checks are used only when
 * OsVersion.IsWindows7 is true; otherwise only Enabled is written.
 */
using rdpguard_ui;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Configuration
{
    /// <summary>
    /// Interaction logic for ConfigWindow.xaml
    /// </summary>
    internal sealed partial class ConfigWindow : BaseDialog
    {
        /// <summary>
        /// The object the dialog edits. It is handed to the sub-dialogs and written back in Apply.
        /// </summary>
        private readonly EnabledSetting config;

        public EnabledSetting Config
        {
            get
            {
                return config;
            }
        }

        protected override string NavigationUrl
        {
            get
            {
                return AppResources.Labels.kr;
            }
        }

        protected override string Subtitle
        {
            get
            {
                string result;
                if (!IsWindows7)
                {
                    result = StringDecoder.dna(17538);
                }
                else
                {
                    result = StringDecoder.dna(17488);
                }
                return result;
            }
        }

        private bool IsWindows7
        {
            get
            {
                return OsVersion.IsWindows7;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigWindow"/> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public ConfigWindow(EnabledSetting settings)
        {
            InitializeComponent();
            // config is rebuilt from settings.Serialize() rather than holding the settings
            // argument itself. Handlers are attached before LoadValues, so the handlers also fire
            // when LoadValues sets the checkboxes.
            config = (EnabledSetting)ProbeBase.Create(typeof(EnabledSetting), settings.Serialize());
            AttachHandlers();
            LoadValues();
        }

        private void LoadValues()
        {
            Rect workArea = SystemParameters.WorkArea;
            // Height is capped at the screen's work area, because AdjustLayout lets the height
            // follow the content.
            MaxHeight = workArea.Height;
            modeRadio.IsChecked = new bool?(ProbeMode.lg == config.Mode);
            notifyCheck.IsChecked = new bool?(config.Enabled3);
            enabledCheck.IsChecked = new bool?(config.Enabled);
            // The two radios are kept as exact opposites. modeRadio is ticked only when Mode
            // equals ProbeMode.lg, and altModeRadio is ticked in every other case.
            altModeRadio.IsChecked = new bool?(!modeRadio.IsChecked.GetValueOrDefault());
            hostsBox.Text = ShortArrayCodec.Format(config.Ports);
            AdjustLayout();
            UpdateControlStates();
        }

        private void AttachHandlers()
        {
            Loaded += OnLoaded;
            layoutGrid.SizeChanged += OnLayoutSizeChanged;
            editLink.Click += OnEditClick;
            addHostLink.Click += OnAddHostClick;
            enabledCheck.Checked += OnEnabledChecked;
            enabledCheck.Unchecked += OnEnabledUnchecked;
            notifyCheck.Checked += OnNotifyChecked;
            notifyCheck.Unchecked += OnNotifyUnchecked;
            modeRadio.Checked += OnModeChecked;
            altModeRadio.Checked += OnAltModeChecked;
            removeHostLink.Click += OnRemoveHostClick;
            applyButton.Click += OnApplyClick;
        }

        /// <summary>
        /// On Windows 7 the extra options panel is shown and the dialog is wider: a minimum of 620
        /// and a width of 620, against 460 and 480 elsewhere.
        /// </summary>
        private void AdjustLayout()
        {
            bool windows7 = IsWindows7;
            MinHeight = 0.0;
            optionsPanel.Visibility = (windows7 ? Visibility.Visible : Visibility.Collapsed);
            MinWidth = (double)(windows7 ? 620 : 460);
            Width = (double)(windows7 ? 620 : 480);
            base.SizeToContent = SizeToContent.Height;
        }

        private void UpdateControlStates()
        {
            bool flag = enabledCheck.IsChecked.GetValueOrDefault();
            // Notify counts only while enabled is ticked. Example: enabled is ticked and notify is
            // not. Then the edit link and the options panel are enabled, but the secondary panel
            // and both host links are disabled.
            bool flag2 = flag && notifyCheck.IsChecked.GetValueOrDefault();
            editLink.IsEnabled = flag;
            secondaryPanel.IsEnabled = flag2;
            optionsPanel.IsEnabled = flag;
            // Only one of the add and remove links can be enabled at a time, because only one
            // radio is ticked.
            addHostLink.IsEnabled = (flag2 && modeRadio.IsChecked.GetValueOrDefault());
            removeHostLink.IsEnabled = (flag2 && altModeRadio.IsChecked.GetValueOrDefault());
        }

        private void ShowAddressList(bool primary)
        {
            // The same config is shared with the list dialog. The add link passes true and the
            // remove link passes false.
            AddressListDialog dialog = new AddressListDialog(config, primary);
            dialog.ShowDialog();
        }

        private void Apply()
        {
            string[] array = null;
            if (IsWindows7)
            {
                bool? flag = enabledCheck.IsChecked;
                bool enabled = flag.GetValueOrDefault();
                bool flag2 = enabled && notifyCheck.IsChecked.GetValueOrDefault();
                if (flag2)
                {
                    array = hostsBox.Text.Split(new char[]
                    {
                        ','
                    });
                    // Each comma-separated entry must trim to a ushort from 1 to 65535. " 443 ,80"
                    // passes, but "80,0" and "80,x" both fail. A blank box skips the check. On
                    // failure the dialog warns, focuses the box and returns without closing.
                    if (!string.IsNullOrWhiteSpace(hostsBox.Text) && array.Any((string q) => !ushort.TryParse(q.Trim(), out ushort num) || num == 0))
                    {
                        MessageBox.Show(this, Strings.Localize(StringDecoder.dna(17289)), base.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        hostsBox.Focus();
                        return;
                    }
                }
                // A complete target is required only when notify is in effect and the first mode
                // radio is ticked.
                if (flag2 && modeRadio.IsChecked.GetValueOrDefault() && config.Target.IsIncomplete)
                {
                    MessageBox.Show(this, Strings.Localize(StringDecoder.dna(17310)), base.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                config.Enabled3 = notifyCheck.IsChecked.GetValueOrDefault();
                // Mode is stored as 1 when modeRadio is ticked and 0 otherwise.
                config.Mode = (ProbeMode)(modeRadio.IsChecked.GetValueOrDefault() ? 1 : 0);
                config.Ports = ShortArrayCodec.Parse(hostsBox.Text, null);
            }
            // Enabled is written on every OS, even when the Windows 7 branch is skipped.
            config.Enabled = enabledCheck.IsChecked.GetValueOrDefault();
            CloseWithResult(true);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The window is fitted to the layout grid when it loads and again on every size change
            // of the grid.
            FitToElement(layoutGrid);
        }

        private void OnLayoutSizeChanged(object sender, SizeChangedEventArgs e)
        {
            FitToElement(layoutGrid);
        }

        private void OnEnabledChecked(object sender, RoutedEventArgs e)
        {
            UpdateControlStates();
        }

        private void OnEnabledUnchecked(object sender, RoutedEventArgs e)
        {
            UpdateControlStates();
        }

        private void OnNotifyChecked(object sender, RoutedEventArgs e)
        {
            UpdateControlStates();
        }

        private void OnNotifyUnchecked(object sender, RoutedEventArgs e)
        {
            UpdateControlStates();
        }

        private void OnModeChecked(object sender, RoutedEventArgs e)
        {
            UpdateControlStates();
        }

        private void OnAltModeChecked(object sender, RoutedEventArgs e)
        {
            UpdateControlStates();
        }

        private void OnAddHostClick(object sender, RoutedEventArgs e)
        {
            ShowAddressList(true);
        }

        private void OnRemoveHostClick(object sender, RoutedEventArgs e)
        {
            ShowAddressList(false);
        }

        private void OnEditClick(object sender, RoutedEventArgs e)
        {
            SimpleInputDialog dialog = new SimpleInputDialog(config.Value);
            // Value changes only when the input dialog returns true. A false or null result leaves
            // Value as it was.
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                config.Value = dialog.Value;
            }
        }

        private void OnApplyClick(object sender, RoutedEventArgs e)
        {
            Apply();
        }
    }
}

/*
 * A modal WPF dialog that edits a working copy of a ModeSetting, which the constructor builds from
 * the serialized argument and the Settings property exposes. LoadSettings copies the setting into
 * the controls, and AttachEvents wires the handlers afterwards. Every control change runs
 * UpdateControls, which sets enabled states and re-runs Validate, so Save is enabled only when
 * Validate reports no error. UpdateKind swaps panels by the kind combo, and UpdateLayoutMode swaps
 * them by the include/exclude radios. Save writes the controls back into the copy and closes with
 * a true result.
 */
using Microsoft.Win32;
using rdpguard_ui;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace Configuration
{
    internal sealed partial class EntryListWindow : BaseDialog
    {
        /// <summary>
        /// The working copy that every edit, the address list dialog and Save act on; it is created
        /// once in the constructor and never replaced.
        /// </summary>
        private readonly ModeSetting settings;

        protected override string Subtitle
        {
            get { return StringDecoder.Decode(9658); }
        }

        public EntryListWindow(ModeSetting setting)
        {
            InitializeComponent();
            new RubberBandSelector(entryList);
            // The copy is built from the argument's serialized form rather than by keeping the
            // argument, so all changes made here land in this object, which callers read through
            // Settings.
            settings = (ModeSetting)ProbeBase.Create(typeof(ModeSetting), setting.Serialize());

            // Loading runs before the handlers are attached, so assigning control values here
            // fires no handler; LoadSettings runs UpdateKind and UpdateLayoutMode itself instead.
            LoadSettings();
            AttachEvents();
        }

        public ModeSetting Settings
        {
            get { return settings; }
        }

        protected override string NavigationUrl
        {
            get { return AppResources.Labels.HelpUrl; }
        }

        /// <summary>
        /// Maps the combo's selected display name back to a state; with nothing selected it yields
        /// Unknown, which Validate rejects in include mode.
        /// </summary>
        private ConnectionState SelectedState
        {
            get
            {
                string name = kindCombo.SelectedItem as string;
                return (name == null) ? ConnectionState.Unknown : ScanPhaseNames.Instance[name];
            }
        }

        /// <summary>
        /// Starting folder for the pickers and the file dialog; Unknown or any state without a case
        /// gives an empty string.
        /// </summary>
        private string DefaultDirectory
        {
            get
            {
                string directory;
                switch (SelectedState)
                {
                case ConnectionState.Disabled: directory = StringDecoder.Decode(9502); break;
                case ConnectionState.Enabled: directory = StringDecoder.Decode(9408); break;
                case ConnectionState.Failed: directory = StringDecoder.Decode(9469); break;
                case ConnectionState.Succeeded: directory = StringDecoder.Decode(9365); break;
                case ConnectionState.Pending: directory = StringDecoder.Decode(9395); break;
                default: return string.Empty;
                }
                return directory;
            }
        }

        private void LoadSettings()
        {
            // Caps the dialog height at the height of the system work area so the window cannot
            // grow taller than the usable screen.
            Rect allScreens = SystemParameters.WorkArea;
            MaxHeight = allScreens.Height;
            enabledCheck.IsChecked = settings.Enabled;
            includeRadio.IsChecked = (PortSelection.Include == settings.PortStrategy);
            // Exclude is the exact opposite of include, so exactly one of the two radios starts
            // checked; the primary and secondary pair below work the same way.
            excludeRadio.IsChecked = !(includeRadio.IsChecked == true);
            kindCombo.ItemsSource = ScanPhaseNames.Instance.Values;
            kindCombo.SelectedItem = ScanPhaseNames.Instance[settings.Mode2];
            // Hosts must hold at least one element here; its first entry fills the single-entry
            // box while the whole array also seeds the list.
            entryBox.Text = settings.Hosts[0];
            AddEntries(settings.Hosts);
            primaryRadio.IsChecked = (ProbeMode.Primary == settings.Mode);
            secondaryRadio.IsChecked = !(primaryRadio.IsChecked == true);
            valueBox.Text = ShortArrayCodec.Format(settings.Ports);
            UpdateKind();
            UpdateLayoutMode();
        }

        private void AttachEvents()
        {
            Loaded += OnLoaded;
            rootGrid.SizeChanged += OnRootSizeChanged;
            enabledCheck.Checked += OnEnabledChecked;
            enabledCheck.Unchecked += OnEnabledUnchecked;
            entryBox.TextChanged += OnEntryTextChanged;
            valueBox.TextChanged += OnValueTextChanged;
            includeRadio.Checked += OnIncludeChecked;
            excludeRadio.Checked += OnExcludeChecked;
            kindCombo.SelectionChanged += OnKindSelectionChanged;
            entryList.SelectionChanged += OnEntryListSelectionChanged;
            entryList.MouseDoubleClick += OnEntryListDoubleClick;
            entryList.PreviewKeyDown += OnEntryListPreviewKeyDown;
            importMenu.Click += OnImportMenuClick;
            editMenu.Click += OnEditMenuClick;
            removeMenu.Click += OnRemoveMenuClick;
            browseButton.Click += OnBrowseClick;
            importButton.Click += OnImportClick;
            editButton.Click += OnEditClick;
            removeButton.Click += OnRemoveClick;
            addLink.Click += OnAddLinkClick;
            secondaryRadio.Checked += OnSecondaryChecked;
            changeLink.Click += OnChangeLinkClick;
            saveButton.Click += OnSaveClick;
            primaryRadio.Checked += OnPrimaryChecked;
        }

        /// <summary>
        /// Makes exactly one of addressPanel and listGrid visible: addressPanel for the Disabled
        /// kind and listGrid for every other kind, including Unknown, then sets the title and
        /// subtitle for that kind.
        /// </summary>
        private void UpdateKind()
        {
            bool isList = (SelectedState == ConnectionState.Disabled);
            addressPanel.Visibility = Visibility.Collapsed;
            listGrid.Visibility = Visibility.Collapsed;
            (isList ? ((UIElement)addressPanel) : ((UIElement)listGrid)).Visibility = Visibility.Visible;
            var (title, subtitle) = SelectedState switch {
                ConnectionState.Disabled => (StringDecoder.Decode(9329), StringDecoder.Decode(9264)),
                ConnectionState.Enabled => (StringDecoder.Decode(9164), StringDecoder.Decode(9203)),
                ConnectionState.Failed => (StringDecoder.Decode(9128), StringDecoder.Decode(9137)),
                ConnectionState.Succeeded => (StringDecoder.Decode(9164), StringDecoder.Decode(9024)),
                ConnectionState.Pending => (StringDecoder.Decode(9164), StringDecoder.Decode(8836)),
                _ => (StringDecoder.Decode(9164), StringDecoder.Decode(8854))
            };
            titleText.Text = rdpguard_ui.Strings.Localize(title);
            subtitleText.Text = rdpguard_ui.Strings.Localize(subtitle);
        }

        private void UpdateLayoutMode()
        {
            // MinHeight is cleared so the window may shrink when the newly visible panel is
            // smaller than the one it replaces.
            MinHeight = 0;
            bool include = (includeRadio.IsChecked == true);
            fileGroup.Visibility = Visibility.Collapsed;
            filePanel.Visibility = Visibility.Collapsed;
            (include ? ((UIElement)fileGroup) : ((UIElement)filePanel)).Visibility = Visibility.Visible;
            UpdateControls();
            // Before the window has loaded, height simply follows content; once it is loaded,
            // fitting is queued at Loaded priority, below layout and render, so it runs after the
            // new visibility has been measured.
            if (!IsLoaded)
            {
                SizeToContent = SizeToContent.Height;
            }
            if (IsLoaded)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, (Action)FitLayout);
            }
        }

        /// <summary>
        /// Recomputes every enabled state and the error line from the current controls; it is cheap
        /// and is called after any change that could affect validation.
        /// </summary>
        private void UpdateControls()
        {
            int selectedCount = 0;
            bool enabled = (enabledCheck.IsChecked == true);
            bool excludeActive = enabled && (excludeRadio.IsChecked == true);
            entryGroup.IsEnabled = enabled;
            fileGroup.IsEnabled = enabled;
            filePanel.IsEnabled = enabled;
            selectedCount = entryList.SelectedItems.Count;
            // Edit needs exactly one selected entry and remove needs at least one; the context
            // menu items mirror the buttons.
            editButton.IsEnabled = enabled && (1 == selectedCount);
            editMenu.IsEnabled = editButton.IsEnabled;
            removeButton.IsEnabled = enabled && (0 < selectedCount);
            removeMenu.IsEnabled = removeButton.IsEnabled;
            importMenu.IsEnabled = enabled;
            // The two address list links are mutually exclusive: add only with exclude and
            // primary, change only with exclude and secondary.
            addLink.IsEnabled = excludeActive && (primaryRadio.IsChecked == true);
            changeLink.IsEnabled = excludeActive && (secondaryRadio.IsChecked == true);
            string error = Validate();
            errorText.Text = error;
            errorText.Visibility = string.IsNullOrEmpty(error) ? Visibility.Collapsed : Visibility.Visible;
            saveButton.IsEnabled = string.IsNullOrEmpty(error);
        }

        /// <summary>
        /// For the Disabled kind the entries are all the list items; for any other kind they are a
        /// single element holding the trimmed text box, which may be an empty string that Validate
        /// then rejects.
        /// </summary>
        private string[] GetEntries()
        {
            return (ConnectionState.Disabled != SelectedState) ? new[] { entryBox.Text.Trim() } : entryList.Items.Cast<string>().ToArray();
        }

        /// <summary>
        /// Returns null when the input can be saved, otherwise a localized message; an unchecked
        /// enable box skips every check, so a disabled setting always saves.
        /// </summary>
        private string Validate()
        {
            if (!(enabledCheck.IsChecked == true))
            {
                return null;
            }

            // Include mode checks only the kind and the entries; the port and address checks below
            // apply only in exclude mode.
            if (includeRadio.IsChecked == true)
            {
                if (ConnectionState.Unknown == SelectedState)
                {
                    return rdpguard_ui.Strings.Localize(StringDecoder.Decode(8752));
                }

                string[] entries = GetEntries();
                if ((0 == entries.Length) || entries.Any(string.IsNullOrWhiteSpace))
                {
                    return rdpguard_ui.Strings.Localize(StringDecoder.Decode(23319));
                }
                return null;
            }
            else
            {
                // A blank port box is accepted. Otherwise each comma-separated piece must parse as
                // a nonzero ushort: "80, 443" passes, while "80,,443" (empty piece), "0" and
                // "70000" (overflow) fail.
                if (!string.IsNullOrWhiteSpace(valueBox.Text))
                {
                    string[] ports = valueBox.Text.Split(',');
                    if (ports.Any(x => !ushort.TryParse(x.Trim(), out ushort port) || (0 == port)))
                    {
                        return rdpguard_ui.Strings.Localize(StringDecoder.Decode(23238));
                    }
                }
                // Primary mode needs a complete Target, and secondary mode needs either
                // UseDefaults or at least one option; both can change through the address list
                // dialog.
                if ((primaryRadio.IsChecked == true) && settings.Target.IsIncomplete)
                {
                    return rdpguard_ui.Strings.Localize(StringDecoder.Decode(22726));
                }
                if ((secondaryRadio.IsChecked == true) && ((!settings.UseDefaults) && (0 == settings.Options.Length)))
                {
                    return rdpguard_ui.Strings.Localize(StringDecoder.Decode(22697));
                }
                return null;
            }
        }

        /// <summary>
        /// Adds trimmed, non-empty entries that are not already present, compared
        /// case-insensitively against the list as it grows, so "C:\A" followed by " c:\a " adds one
        /// entry.
        /// </summary>
        private void AddEntries(IEnumerable<string> entries)
        {
            foreach (string entry in entries)
            {
                string trimmed = entry?.Trim();
                if (string.IsNullOrEmpty(trimmed))
                {
                    continue;
                }
                if (!entryList.Items.Cast<string>().Contains(trimmed, StringComparer.OrdinalIgnoreCase))
                {
                    entryList.Items.Add(trimmed);
                }
            }
        }

        /// <summary>
        /// Shows the folder picker owned by this window; a cancelled picker yields an empty array,
        /// so callers only need a length check.
        /// </summary>
        private string[] PickFolders(string initialDirectory, bool multiselect)
        {
            var picker = new FolderPicker
            {
                InitialDirectory = initialDirectory,
                AllowMultiselect = multiselect,
            };
            var handle = new WindowInteropHelper(this).Handle;
            return picker.ShowFolderDialog(handle) ? picker.FileNames : Array.Empty<string>();
        }

        private void Browse()
        {
            // The Failed kind browses for an existing file, and every other kind browses for one
            // folder, starting at the current text or, when that is empty, at the default
            // directory.
            if (ConnectionState.Failed == SelectedState)
            {
                var dialog = new OpenFileDialog
                {
                    Title = rdpguard_ui.Strings.Localize(StringDecoder.Decode(21774)),
                    InitialDirectory = DefaultDirectory,
                    FileName = entryBox.Text.Trim(),
                    CheckFileExists = true
                };
                bool? result = dialog.ShowDialog();
                if (result == true)
                {
                    entryBox.Text = dialog.FileName;
                }
            }
            else
            {
                string current = entryBox.Text.Trim();
                string[] folders = PickFolders((0 == current.Length) ? DefaultDirectory : current, false);
                if (0 != folders.Length)
                {
                    entryBox.Text = folders[0];
                }
            }
        }

        private void ImportEntries()
        {
            // Multi-select import; duplicates and a cancelled picker add nothing because
            // AddEntries filters them.
            string[] folders = PickFolders(DefaultDirectory, true);
            AddEntries(folders);
            UpdateControls();
        }

        private void EditEntry()
        {
            if (1 != entryList.SelectedItems.Count)
            {
                return;
            }
            int index = entryList.SelectedIndex;
            string[] folders = PickFolders((string)entryList.SelectedItem, false);
            // Picking a folder already in the list, including the entry being edited, leaves the
            // list unchanged.
            if ((0 == folders.Length) || entryList.Items.Cast<string>().Contains(folders[0], StringComparer.OrdinalIgnoreCase))
            {
                return;
            }
            // The entry is replaced in place and its index is selected again so the edited entry
            // stays selected.
            entryList.Items[index] = folders[0];
            entryList.SelectedIndex = index;
            UpdateControls();
        }

        private void RemoveEntries()
        {
            // Selected items are copied to an array first, because removing items changes
            // SelectedItems while it would be enumerated.
            string[] selected = entryList.SelectedItems.Cast<string>().ToArray();
            foreach (string item in selected)
            {
                entryList.Items.Remove(item);
            }
            UpdateControls();
        }

        private void OnEntryListPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Shortcuts fire only without modifier keys, and only Insert, F2 and Delete are marked
            // handled, so all other keys keep their normal list behaviour.
            if (ModifierKeys.None != Keyboard.Modifiers)
            {
                return;
            }
            switch (e.Key)
            {
            case Key.Insert:
                ImportEntries();
                break;
            case Key.F2:
                EditEntry();
                break;
            case Key.Delete:
                RemoveEntries();
                break;
            default:
                return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// The dialog receives the working copy itself, and UpdateControls runs afterwards so
        /// validation reflects whatever Target or Options state it leaves behind.
        /// </summary>
        private void ShowAddressList(bool add)
        {
            var dialog = new AddressListDialog(settings, add);
            dialog.ShowDialog();
            UpdateControls();
        }

        private void Save()
        {
            // Validation is repeated here even though the Save button is already disabled on
            // error, so an invalid state is never written.
            if (!string.IsNullOrEmpty(Validate()))
            {
                return;
            }

            settings.Enabled = (enabledCheck.IsChecked == true);
            settings.PortStrategy = (includeRadio.IsChecked == true) ? PortSelection.Include : PortSelection.Exclude;
            settings.Mode2 = SelectedState;
            settings.Hosts = GetEntries();
            // An empty port box is parsed together with DefaultPorts, which is passed as the
            // second argument.
            settings.Ports = ShortArrayCodec.Parse(valueBox.Text, settings.DefaultPorts);
            settings.Mode = (primaryRadio.IsChecked == true) ? ProbeMode.Primary : ProbeMode.Secondary;
            CloseWithResult(true);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            FitToElement(rootGrid);
        }

        private void OnRootSizeChanged(object sender, SizeChangedEventArgs e)
        {
            FitToElement(rootGrid);
        }

        private void OnEnabledChecked(object sender, RoutedEventArgs e)
        {
            UpdateControls();
        }

        private void OnEnabledUnchecked(object sender, RoutedEventArgs e)
        {
            UpdateControls();
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateControls();
        }

        private void OnValueTextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateControls();
        }

        private void OnPrimaryChecked(object sender, RoutedEventArgs e)
        {
            UpdateControls();
        }

        private void OnSecondaryChecked(object sender, RoutedEventArgs e)
        {
            UpdateControls();
        }

        private void OnEntryListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateControls();
        }

        private void OnIncludeChecked(object sender, RoutedEventArgs e)
        {
            UpdateLayoutMode();
        }

        private void OnExcludeChecked(object sender, RoutedEventArgs e)
        {
            UpdateLayoutMode();
        }

        /// <summary>
        /// Changing the kind swaps panels and titles first and then relayouts; the relayout also
        /// re-validates, since GetEntries depends on the kind.
        /// </summary>
        private void OnKindSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateKind();
            UpdateLayoutMode();
        }

        private void OnBrowseClick(object sender, RoutedEventArgs e)
        {
            Browse();
        }

        private void OnImportClick(object sender, RoutedEventArgs e)
        {
            ImportEntries();
        }

        private void OnImportMenuClick(object sender, RoutedEventArgs e)
        {
            ImportEntries();
        }

        private void OnEditClick(object sender, RoutedEventArgs e)
        {
            EditEntry();
        }

        private void OnEditMenuClick(object sender, RoutedEventArgs e)
        {
            EditEntry();
        }

        private void OnRemoveClick(object sender, RoutedEventArgs e)
        {
            RemoveEntries();
        }

        private void OnRemoveMenuClick(object sender, RoutedEventArgs e)
        {
            RemoveEntries();
        }

        /// <summary>
        /// Only a left double click that starts inside a list item container opens the editor, so
        /// double clicks on empty space or the scroll bar do nothing.
        /// </summary>
        private void OnEntryListDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (MouseButton.Left == e.ChangedButton)
            {
                if (e.OriginalSource is DependencyObject source)
                {
                    if (ItemsControl.ContainerFromElement(entryList, source) is ListBoxItem)
                    {
                        EditEntry();
                    }
                }
            }
        }

        private void OnAddLinkClick(object sender, RoutedEventArgs e)
        {
            ShowAddressList(true);
        }

        private void OnChangeLinkClick(object sender, RoutedEventArgs e)
        {
            ShowAddressList(false);
        }

        private void OnSaveClick(object sender, RoutedEventArgs e)
        {
            Save();
        }

        /// <summary>
        /// Parameterless wrapper so fitting can be queued as an Action through the dispatcher in
        /// UpdateLayoutMode.
        /// </summary>
        private void FitLayout()
        {
            FitToElement(rootGrid);
        }
    }
}

/*
 * A WPF control for editing a geo-IP policy: a mode (allow or deny), a list of country rule
 * entries, and, in allow mode only, a group of host exclusions. The Policy setter loads a settings
 * object into the radio buttons, list and checkbox, and the getter writes the on-screen state back
 * into that same object. Switching mode swaps the visible rule list with a stored one, so each
 * mode keeps its own entries. Each button, menu and key handler opens a dialog or edits the lists,
 * then calls Ele to refresh visibility and enabled state. When the options dialog changes the
 * database version, MessageHub is asked for fresh data, and the reply replaces matching entries by
 * name.
 */
using rdpguard.lib;
using rdpguard_ui;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Configuration
{
    /// <summary>
    /// Interaction logic for GeoIPEditor.xaml
    /// </summary>
    sealed partial class GeoIpPolicyPanel : UserControl
    {
        public event EventHandler HelpRequested;
        /// <summary>
        /// The object passed in through Policy. The dialogs write exclusions and the database
        /// version straight into it, so these survive while the control is in deny mode.
        /// </summary>
        private ProtectionSettings settings = new ProtectionSettings();
        /// <summary>
        /// Rules belonging to the mode that is not shown. Expand swaps this array with
        /// rulesList.Files.
        /// </summary>
        private ManifestEntry[] storedRules = Array.Empty<ManifestEntry>();
        public GeoIpPolicyPanel()
        {
            InitializeComponent();

            // This is set before hndl attaches Expand, so the first check does not swap any lists.
            denyRadio.IsChecked = true;

            hndl();
        }
        public ProtectionSettings Policy
        {
            set
            {
                settings = value;

                // Any mode other than Allow is shown as deny.
                denyRadio.IsChecked = !(GeoIPMode.Allow == value.GeoIpMode);
                allowRadio.IsChecked = GeoIPMode.Allow == value.GeoIpMode;
                rulesList.Files = value.Rules;
                rulesList.Groups = GeoIPMode.Allow == value.GeoIpMode ? value.Exclusions : Array.Empty<HostEntry>();

                enableCheck.IsChecked = value.ApplyDefaultRules;

                // The mode that was not loaded starts with no rules.
                storedRules = Array.Empty<ManifestEntry>();

                Ele(); // appeareance
            }
            get
            {
                // Exclusions and GeoIpDbVersion are not read back here, because the dialogs and
                // Refresh already wrote them into settings.
                settings.GeoIpMode = allowRadio.IsChecked == true ? GeoIPMode.Allow : GeoIPMode.Deny;
                settings.ApplyDefaultRules = enableCheck.IsChecked == true;

                settings.Rules = rulesList.Files;

                return settings;
            }
        }
        private void hndl()
        {
            // Checked fires only on the newly checked radio, so each mode switch swaps the lists
            // exactly once.
            denyRadio.Checked += Expand;
            allowRadio.Checked += Expand;
            addSingleMenuItem.Click += (sender, e) => Insert1();
            addCountryMenuItem.Click += (sender, e) => AddExclusions();
            rulesList.SelectionChanged += (sender, e) => Ele();
            rulesList.GroupActivated += (sender, e) => EditExclusions();
            rulesList.PreviewKeyDown += (sender, e) =>
                {
                    // Delete acts only when Ele has enabled removeButton, which means something is
                    // selected.
                    if (Key.Delete == e.Key && removeButton.IsEnabled)
                    {
                        RemoveSelected();
                        e.Handled = true;
                        return;
                    }

                    if (Key.Insert == e.Key)
                    {
                        Insert();
                        e.Handled = true;
                    }
                };
            
            editButton.Click += (sender, e) => EditExclusions();
            addButton.Click += (sender, e) => Insert();
            removeButton.Click += (sender, e) => RemoveSelected();
            settingsButton.Click += (sender, e) => Refresh();
            helpLink.Click += (sender, e) => { if (HelpRequested != null) HelpRequested(this, EventArgs.Empty); };
            // Detaches from the static hub in case a database reply is still pending when the
            // control unloads.
            Unloaded += (sender, e) => MessageHub.Received -= Ext_Received;
        }
        private void Expand(object sender, RoutedEventArgs e)
        {
            addMenuItem.IsSubmenuOpen = false;

            // For example, in deny mode with rules A and B and nothing stored, switching to allow
            // shows an empty list and stores A and B. Switching back restores A and B.
            var oldB = rulesList.Files;
            rulesList.Files = storedRules;
            storedRules = oldB;

            rulesList.Groups = allowRadio.IsChecked == true ? settings.Exclusions : Array.Empty<HostEntry>();

            Ele();
        }
        private void Insert()
        {
            // Deny mode has only one kind of item, so Insert opens the country dialog directly.
            // Allow mode instead toggles the menu that offers countries or exclusions.
            if (allowRadio.IsChecked != true)
            {
                Insert1();
                return;
            }

            addMenuItem.IsSubmenuOpen = !addMenuItem.IsSubmenuOpen;
        }
        private void Insert1()
        {
            GeoIpStatusWindow dlg1 = new GeoIpStatusWindow(rulesList.Files, settings.GeoIpDbVersion);
            if (dlg1.ShowDialog() != true)
            {
                return;
            }

            // Picked hosts are appended to the list, and duplicates are not filtered out.
            rulesList.Files = rulesList.Files.Concat(dlg1.Hosts).ToArray();

            Ele();
        }
        private void EditExclusions()
        {
            // The editor opens only when the exclusion group row is selected.
            if (!rulesList.IsGroupSelected)
                return;

            EntryListWindow3 dlg1 = new EntryListWindow3(settings.Exclusions);
            if (dlg1.ShowDialog() != true)
                return;

            settings.Exclusions = dlg1.ActiveEntries;
            rulesList.Groups = settings.Exclusions;
            Ele();
        }
        private void AddExclusions()
        {
            AddressEditWindow dlg1 = new AddressEditWindow(null, 2, null);
            if (dlg1.ShowDialog() != true)
                return;

            settings.Exclusions = settings.Exclusions.Concat(dlg1.ParsedEntries).ToArray();
            rulesList.Groups = settings.Exclusions;
            Ele();
        }
        private void RemoveSelected()
        {
            var selectedItems = rulesList.SelectedFiles;

            // Removing the selected group clears every exclusion.
            if (rulesList.IsGroupSelected)
            {
                settings.Exclusions = Array.Empty<HostEntry>();
                rulesList.Groups = Array.Empty<HostEntry>();
            }

            // Except matches items by equality and also drops duplicates from the rules that
            // remain.
            rulesList.Files = rulesList.Files.Except(selectedItems).ToArray();

            Ele();
        }
        private void Refresh()
        {
            // The old version is kept so that data is requested only if the dialog changes it.
            var previousVersion = settings.GeoIpDbVersion;

            // Reading Policy first copies the current on-screen state into settings, so the dialog
            // sees it.
            var client1 = new OptionsDialog(Policy);
            if (client1.ShowDialog() != true)
                return;

            client1.SaveSettings(settings);

            if (previousVersion == settings.GeoIpDbVersion)
                return;

            statusText.Text = Strings.Localize("Downloading update data...");

            // Removing the handler before adding it keeps a single subscription if Refresh runs
            // again before a reply arrives.
            MessageHub.Received -= Ext_Received;
            MessageHub.Received += Ext_Received;
            try
            {
                MessageHub.SendDatabaseVersion(settings.GeoIpDbVersion, false);
            }
            catch (Exception exc)
            {
                // If sending fails, no reply is expected, so the handler is detached and the error
                // is shown.
                MessageHub.Received -= Ext_Received;
                statusText.Text = exc.Message;
            }
        }
        private void Ext_Received(object sender, ManifestLoadedArgs e)
        {
            // The handler is one-shot: it detaches on the first reply.
            MessageHub.Received -= Ext_Received;

            // The reply can arrive on another thread, so the UI updates are queued to the
            // dispatcher.
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (e.Manifest.Success == false)
                    {
                        statusText.Text = e.Manifest.Error;
                        return;
                    }

                    // The new entries are keyed by Name. A reply with two entries of the same name
                    // makes ToDictionary throw.
                    var dic1 = e.Manifest.Entries.ToDictionary(d => d.Name);

                    statusText.Text = string.Empty;

                    // Both the shown and the stored lists are refreshed. Entries missing from the
                    // reply are kept unchanged.
                    storedRules = storedRules.Select(d => dic1.TryGetValue(d.Name, out var z) ? z : d).ToArray();
                    rulesList.Files = rulesList.Files.Select(d => dic1.TryGetValue(d.Name, out var z) ? z : d).ToArray();

                    Ele();
                }));
        }
        private void Ele()
        {
            bool isAllow = allowRadio.IsChecked == true;

            /* Buttons */

            addButton.Visibility = isAllow ? Visibility.Collapsed : Visibility.Visible;
            toolbarMenu.Visibility = isAllow ? Visibility.Visible : Visibility.Collapsed;
            // The edit button appears only in allow mode and only while the exclusion group is
            // selected.
            editButton.Visibility = (isAllow && rulesList.IsGroupSelected) ? Visibility.Visible : Visibility.Collapsed;

            enableCheck.Visibility = isAllow ? Visibility.Visible : Visibility.Collapsed;

            editButton.IsEnabled = rulesList.IsGroupSelected;
            removeButton.IsEnabled = rulesList.SelectedFiles.Any() || rulesList.IsGroupSelected;

            /*  GEO IP DATABASE NOTIFICATION  */

            bool isLarge = rulesList.Files.Sum(entry => entry.FileSize) > 10000;
            // For example, entries of size 6000 and 5000 sum to 11000, which is above 10000, so
            // the warning shows.
            warningGrid.Visibility = isLarge ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}

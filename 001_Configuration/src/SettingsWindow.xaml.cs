/*
 * Edits a working TargetSetting in a dialog. The constructor builds that object from the
 * serialized form of the passed setting and loads its values into the controls. Only after loading
 * does it attach the event handlers, and every handler that changes a control ends in
 * UpdateControls, which recomputes which controls are enabled and the validation message. The host
 * list is filled through a folder picker, using buttons, menu items, keys and double-click, with
 * trimming and case-insensitive de-duplication. Apply writes the controls back only when
 * GetValidationError finds nothing, then closes with a true result, and callers read the edited
 * object through Config.
 */
#pragma warning disable CS1591

namespace Configuration {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    
    
    /// <summary>
    /// SettingsWindow
    /// </summary>
    internal sealed partial class SettingsWindow : BaseDialog {
        
        /// <summary>
        /// Working object that all edits land in: Apply writes the control values here, and
        /// DialogLink_Click writes Verbose and Quiet here directly.
        /// </summary>
        private readonly TargetSetting config;
        
        /// <inheritdoc />
        protected override string Subtitle {
            get {
                return StringDecoder.dna(8331);
            }
        }
        
        public SettingsWindow(TargetSetting setting) {
            this.InitializeComponent();
            new RubberBandSelector(this.itemsListBox);
            // Builds the working object from setting.Serialize() instead of keeping a reference to
            // the caller's object, so the dialog's writes go to this new object.
            this.config = ((TargetSetting)(ProbeBase.Create(typeof(TargetSetting), setting.Serialize())));
            // LoadSettings runs before SubscribeEvents, so setting IsChecked, SelectedItem and
            // Text while loading fires none of the handlers; LoadSettings calls UpdateModeTexts
            // and UpdateControls itself instead.
            this.LoadSettings();
            this.SubscribeEvents();
        }
        
        public TargetSetting Config {
            get {
                return this.config;
            }
        }
        
        /// <inheritdoc />
        protected override string NavigationUrl {
            get {
                return AppResources.Labels.kv;
            }
        }
        
        /// <summary>
        /// Maps the combo box's selected name back to a SessionEvent through ModeNames, the reverse
        /// of the enum-to-name lookup used in LoadSettings; no selection yields Unknown, which
        /// GetValidationError rejects.
        /// </summary>
        private SessionEvent SelectedMode {
            get {
                string name = (this.modeComboBox.SelectedItem as string);
                if ((name == null)) {
                    return SessionEvent.Unknown;
                }
                return ModeNames.Instance[name];
            }
        }
        
        private void LoadSettings() {
            // Caps the window to the work-area height, lowering MinHeight first so it never
            // exceeds MaxHeight; e.g. work area 700, MinHeight 800, Height 900 gives MaxHeight
            // 700, MinHeight 700, Height 700.
            System.Windows.Rect workArea = System.Windows.SystemParameters.WorkArea;
            this.MaxHeight = workArea.Height;
            this.MinHeight = System.Math.Min(this.MinHeight, this.MaxHeight);
            this.Height = System.Math.Min(this.Height, this.MaxHeight);
            this.enabledCheckBox.IsChecked = new System.Nullable<bool>(this.config.Enabled);
            this.modeComboBox.ItemsSource = ModeNames.Instance.Values;
            this.modeComboBox.SelectedItem = ModeNames.Instance[this.config.Target2];
            // Going through AddItems means stored hosts are trimmed, blanks dropped and
            // case-insensitive duplicates collapsed before they are shown.
            this.AddItems(this.config.Hosts);
            this.optionCheckBox.IsChecked = new System.Nullable<bool>(this.config.IsDefault);
            this.valueTextBox.Text = this.config.DisplayName;
            this.UpdateModeTexts();
            this.UpdateControls();
        }
        
        private void SubscribeEvents() {
            this.enabledCheckBox.Checked += new System.Windows.RoutedEventHandler(this.EnabledCheckBox_Checked);
            this.enabledCheckBox.Unchecked += new System.Windows.RoutedEventHandler(this.EnabledCheckBox_Unchecked);
            this.optionCheckBox.Checked += new System.Windows.RoutedEventHandler(this.OptionCheckBox_Checked);
            this.optionCheckBox.Unchecked += new System.Windows.RoutedEventHandler(this.OptionCheckBox_Unchecked);
            this.itemsListBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.ItemsListBox_SelectionChanged);
            this.itemsListBox.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.ItemsListBox_PreviewKeyDown);
            this.itemsListBox.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(this.ItemsListBox_MouseDoubleClick);
            this.addButton.Click += new System.Windows.RoutedEventHandler(this.AddButton_Click);
            this.addMenuItem.Click += new System.Windows.RoutedEventHandler(this.AddMenuItem_Click);
            this.editButton.Click += new System.Windows.RoutedEventHandler(this.EditButton_Click);
            this.editMenuItem.Click += new System.Windows.RoutedEventHandler(this.EditMenuItem_Click);
            this.removeButton.Click += new System.Windows.RoutedEventHandler(this.RemoveButton_Click);
            this.removeMenuItem.Click += new System.Windows.RoutedEventHandler(this.RemoveMenuItem_Click);
            this.modeComboBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.ModeComboBox_SelectionChanged);
            this.valueTextBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.ValueTextBox_TextChanged);
            this.dialogLink.Click += new System.Windows.RoutedEventHandler(this.DialogLink_Click);
            this.applyButton.Click += new System.Windows.RoutedEventHandler(this.ApplyButton_Click);
        }
        
        /// <summary>
        /// Chooses a hint/detail key pair for Login, another for Logout, and a default pair for
        /// every other mode including Unknown, then localizes both keys for display.
        /// </summary>
        private void UpdateModeTexts() {
            string hint;
            string detail;
            switch (this.SelectedMode) {
                case SessionEvent.Login:
                    (hint, detail) = (StringDecoder.dna(23702), StringDecoder.dna(23737));
                    break;
                case SessionEvent.Logout:
                    (hint, detail) = (StringDecoder.dna(23644), StringDecoder.dna(23668));
                    break;
                default:
                    (hint, detail) = (StringDecoder.dna(23559), StringDecoder.dna(23595));
                    break;
            }
            this.hintTextBlock.Text = rdpguard_ui.Strings.Localize(hint);
            this.detailTextBlock.Text = rdpguard_ui.Strings.Localize(detail);
        }
        
        /// <summary>
        /// Derives all enabling from the enabled check box and the list selection: with it checked
        /// and two items selected, edit is off and remove is on; the options grid also needs the
        /// option box checked, and the dialog link needs mode None. Apply is enabled exactly when
        /// there is no validation error, and the error text is collapsed when empty.
        /// </summary>
        private void UpdateControls() {
            bool enabled = default(bool);
            int selectedCount = default(int);
            string error = default(string);
            System.Nullable<bool> isChecked = this.enabledCheckBox.IsChecked;
            enabled = isChecked.GetValueOrDefault();
            selectedCount = this.itemsListBox.SelectedItems.Count;
            this.modePanel.IsEnabled = enabled;
            this.detailsPanel.IsEnabled = enabled;
            this.optionCheckBox.IsEnabled = enabled;
            this.optionsGrid.IsEnabled = (enabled && (this.optionCheckBox.IsChecked ?? false));
            this.dialogLink.IsEnabled = (enabled && (this.SelectedMode == SessionEvent.None));
            this.addMenuItem.IsEnabled = enabled;
            this.editButton.IsEnabled = (enabled && (1 == selectedCount));
            this.editMenuItem.IsEnabled = this.editButton.IsEnabled;
            this.removeButton.IsEnabled = (enabled && (selectedCount > 0));
            this.removeMenuItem.IsEnabled = this.removeButton.IsEnabled;
            error = this.GetValidationError();
            this.errorTextBlock.Text = error;
            this.errorTextBlock.Visibility = (String.IsNullOrEmpty(error) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible);
            this.applyButton.IsEnabled = String.IsNullOrEmpty(error);
        }
        
        /// <summary>
        /// Returns the first failing rule in a fixed order (mode Unknown, empty list, option
        /// checked with a blank value), or null. When the setting is disabled nothing else is
        /// checked, so a disabled setting passes with an empty list or no mode.
        /// </summary>
        private string GetValidationError() {
            if ((this.enabledCheckBox.IsChecked.GetValueOrDefault() == false)) {
                return null;
            }
            if ((SessionEvent.Unknown == this.SelectedMode)) {
                return rdpguard_ui.Strings.Localize(StringDecoder.dna(23516));
            }
            if ((this.itemsListBox.Items.Count == 0)) {
                return rdpguard_ui.Strings.Localize(StringDecoder.dna(23522));
            }
            if ((this.optionCheckBox.IsChecked.GetValueOrDefault() 
                        && String.IsNullOrWhiteSpace(this.valueTextBox.Text))) {
                return rdpguard_ui.Strings.Localize(StringDecoder.dna(23450));
            }
            return null;
        }
        
        /// <summary>
        /// Trims each entry, skips null or blank ones, and compares against items already in the
        /// list, including those added earlier in the same call, so "Foo" followed by " foo "
        /// yields the single entry "Foo".
        /// </summary>
        private void AddItems(System.Collections.Generic.IEnumerable<string> items) {
            System.Collections.Generic.IEnumerator<string> e = items.GetEnumerator();
            try {
                while (e.MoveNext()) {
                    string current = e.Current;
                    string trimmed;
                    if ((current == null)) {
                        trimmed = null;
                    }
                    else {
                        trimmed = current.Trim();
                    }
                    string item = trimmed;
                    if (String.IsNullOrEmpty(item)) {
                        continue;
                    }
                    if ((this.itemsListBox.Items.Cast<string>().Contains(item, System.StringComparer.OrdinalIgnoreCase) == false)) {
                        this.itemsListBox.Items.Add(item);
                    }
                }
            }
            finally {
                if ((e != null)) {
                    e.Dispose();
                }
            }
        }
        
        /// <summary>
        /// Returns an empty array instead of null when the picker is not confirmed, so callers can
        /// pass the result straight on; the window handle makes this window the picker's owner.
        /// </summary>
        private string[] PickItems(string initialDirectory, bool allowMultiselect) {
            FolderPicker picker = new FolderPicker() {
                InitialDirectory = initialDirectory,
                AllowMultiselect = allowMultiselect
            };
            if ((picker.ShowFolderDialog(new System.Windows.Interop.WindowInteropHelper(this).Handle) == false)) {
                return System.Array.Empty<string>();
            }
            return picker.FileNames;
        }
        
        private void AddItem() {
            // With mode Unknown the picker opens at a fixed decoded directory; every other mode
            // passes an empty string.
            string initialDirectory = (this.SelectedMode == SessionEvent.Unknown ?
                    StringDecoder.dna(23466) :
                    String.Empty);
            this.AddItems(this.PickItems(initialDirectory, true));
            this.UpdateControls();
        }
        
        /// <summary>
        /// Works only with exactly one selected item and starts the single-select picker at that
        /// item's text. The replacement is skipped when nothing is picked or the pick already
        /// exists ignoring case, which includes the item itself. After the item is replaced, its
        /// index is selected again.
        /// </summary>
        private void EditItem() {
            int index = default(int);
            if ((1 != this.itemsListBox.SelectedItems.Count)) {
                return;
            }
            index = this.itemsListBox.SelectedIndex;
            string[] picked = this.PickItems(((string)(this.itemsListBox.SelectedItem)), false);
            if (((picked.Length != 0) 
                        && (this.itemsListBox.Items.Cast<string>().Contains(picked[0], System.StringComparer.OrdinalIgnoreCase) == false))) {
                this.itemsListBox.Items[index] = picked[0];
                this.itemsListBox.SelectedIndex = index;
                this.UpdateControls();
            }
        }
        
        private void RemoveSelectedItems() {
            int i = default(int);
            string item = default(string);
            // Copies the selection to an array first, because removing from Items changes
            // SelectedItems while the loop would still be walking it.
            string[] selected = this.itemsListBox.SelectedItems.Cast<string>().ToArray();
            for (i = 0; (i < selected.Length); i = (i + 1)) {
                item = selected[i];
                this.itemsListBox.Items.Remove(item);
            }
            this.UpdateControls();
        }
        
        /// <summary>
        /// Acts only when no modifier key is held: Insert adds, Delete removes and F2 edits, and
        /// only these three keys are marked handled.
        /// </summary>
        private void ItemsListBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if ((System.Windows.Input.Keyboard.Modifiers != System.Windows.Input.ModifierKeys.None)) {
                return;
            }
            System.Windows.Input.Key key = e.Key;
            if ((key == System.Windows.Input.Key.Insert)) {
                this.AddItem();
            }
            else {
                if ((key == System.Windows.Input.Key.Delete)) {
                    this.RemoveSelectedItems();
                }
                else {
                    if ((key == System.Windows.Input.Key.F2)) {
                        this.EditItem();
                    }
                    else {
                        return;
                    }
                }
            }
            e.Handled = true;
        }
        
        /// <summary>
        /// Validates again instead of relying on the apply button's state, so a call made while the
        /// input is invalid changes nothing and leaves the dialog open.
        /// </summary>
        private void Apply() {
            if ((String.IsNullOrEmpty(this.GetValidationError()) == false)) {
                return;
            }
            this.config.Enabled = this.enabledCheckBox.IsChecked.GetValueOrDefault();
            this.config.Target2 = this.SelectedMode;
            this.config.Hosts = this.itemsListBox.Items.Cast<string>().ToArray();
            this.config.IsDefault = this.optionCheckBox.IsChecked.GetValueOrDefault();
            // The text box was loaded from DisplayName but is written back to Name.
            this.config.Name = this.valueTextBox.Text;
            this.CloseWithResult(true);
        }
        
        private void EnabledCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e) {
            this.UpdateControls();
        }
        
        private void EnabledCheckBox_Unchecked(object sender, System.Windows.RoutedEventArgs e) {
            this.UpdateControls();
        }
        
        private void OptionCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e) {
            this.UpdateControls();
        }
        
        private void OptionCheckBox_Unchecked(object sender, System.Windows.RoutedEventArgs e) {
            this.UpdateControls();
        }
        
        private void ValueTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            this.UpdateControls();
        }
        
        private void ItemsListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            this.UpdateControls();
        }
        
        private void ModeComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            this.UpdateModeTexts();
            this.UpdateControls();
        }
        
        private void AddButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.AddItem();
        }
        
        private void AddMenuItem_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.AddItem();
        }
        
        private void EditButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.EditItem();
        }
        
        private void EditMenuItem_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.EditItem();
        }
        
        private void RemoveButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.RemoveSelectedItems();
        }
        
        private void RemoveMenuItem_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.RemoveSelectedItems();
        }
        
        /// <summary>
        /// Edits only on a left double-click whose source lies inside a ListBoxItem container, so
        /// double-clicking empty list space does nothing.
        /// </summary>
        private void ItemsListBox_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if ((e.ChangedButton == System.Windows.Input.MouseButton.Left)) {
                System.Windows.DependencyObject source = (e.OriginalSource as System.Windows.DependencyObject);
                if (((source != null) 
                            && (System.Windows.Controls.ItemsControl.ContainerFromElement(this.itemsListBox, source) is System.Windows.Controls.ListBoxItem))) {
                    this.EditItem();
                }
            }
        }
        
        /// <summary>
        /// Opens EditDialog seeded with the current Verbose and Quiet. On confirmation it stores ml
        /// and mm in the working object at once, independent of Apply; if the dialog is cancelled,
        /// they stay unchanged.
        /// </summary>
        private void DialogLink_Click(object sender, System.Windows.RoutedEventArgs e) {
            EditDialog dialog = new EditDialog(this.config.Verbose, this.config.Quiet, AppResources.Labels.th);
            if ((dialog.ShowDialog().GetValueOrDefault() == false)) {
                return;
            }
            this.config.Verbose = dialog.ml;
            this.config.Quiet = dialog.mm;
        }
        
        private void ApplyButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.Apply();
        }
    }
}

#pragma warning restore CS1591

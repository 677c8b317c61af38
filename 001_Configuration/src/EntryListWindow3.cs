/*
 * Shows a dialog that lists host entries in a grid and lets the user add, edit, delete, sort and
 * select them before closing with a yes or no result. Entries that are already expired are dropped
 * when the list loads, and again when ActiveEntries is read. The grid's ItemsSource is a plain
 * list that the code edits in place. After each edit, RefreshGrid re-sorts that list by whichever
 * column carries a sort direction, redraws the grid, restores a selection and updates which
 * buttons are enabled.
 */
namespace Configuration {
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Documents;
	using System.Windows.Input;
	
	internal sealed partial class EntryListWindow3 : BaseDialog {
		
		public EntryListWindow3 (HostEntry[] entries) {
			this.InitializeComponent();
			this.LoadEntries(entries);
			this.AttachHandlers();
		}
		
		protected override string Subtitle {
			get {
				return StringDecoder.dna(22302);
			}
		}
		
		protected override string NavigationUrl => ResourceKeys.Labels.tv;
		
		/// <summary>
		/// Expiry is checked again at read time, so an entry that expires while the dialog is open
		/// is left out of the result.
		/// </summary>
		public HostEntry[] ActiveEntries => this.Rows.Select(row => row.Entry).Where(entry => !entry.IsExpiredAt(DateTime.UtcNow)).ToArray();
		
		private void AttachHandlers() {
			this.EntryGrid.SelectionChanged += this.OnSelectionChanged;
			this.EntryGrid.MouseDoubleClick += this.OnGridDoubleClick;
			this.EntryGrid.Sorting += this.OnSorting;
			this.EnableButton.Click += this.OnEnableButtonClick;
			this.EnableMenuItem.Click += this.OnEnableMenuItemClick;
			this.SelectAllMenuItem.Click += this.OnSelectAllClick;
			this.PreviewKeyDown += this.OnPreviewKeyDown;
			this.AddButton.Click += (sender, args) => this.AddEntries();
			this.EditMenuItem.Click += (sender, args) => this.AddEntries();
			this.EditButton.Click += (sender, args) => this.EditSelected();
			this.DeleteMenuItem.Click += (sender, args) => this.EditSelected();
			this.DeleteButton.Click += (sender, args) => this.DeleteSelected();
			this.AddMenuItem.Click += (sender, args) => this.DeleteSelected();
			this.DisableMenuItem.Click += (sender, args) => this.CloseWithResult(false);
		}
		
		/// <summary>
		/// Valid only after LoadEntries has set ItemsSource. The grid shows this list directly, so
		/// any change to it must be followed by Items.Refresh.
		/// </summary>
		private System.Collections.Generic.List<EntryRow> Rows => (System.Collections.Generic.List<EntryRow>)this.EntryGrid.ItemsSource;
		
		private void LoadEntries(HostEntry[] entries) {
			this.EntryGrid.ItemsSource = entries.Where(entry => !entry.IsExpiredAt(DateTime.UtcNow)).Select(entry => new EntryRow(entry)).ToList();
			this.UpdateButtons();
		}
		
		private void UpdateButtons() {
			int len = this.EntryGrid.SelectedItems.Count;
			// Deleting works on any number of selected rows, but editing needs exactly one. For
			// example, with three rows selected, DeleteButton is enabled and EditButton is
			// disabled.
			this.AddMenuItem.IsEnabled = this.DeleteButton.IsEnabled = len > 0;
			this.SelectAllMenuItem.IsEnabled = this.Rows.Count > 0;
			this.DeleteMenuItem.IsEnabled = this.EditButton.IsEnabled = 1 == len;
		}
		
		private void RefreshGrid(EntryRow[] selection) {
			// OnSorting clears every other column's direction, so at most one column has one, and
			// FirstOrDefault finds it.
			var column = this.EntryGrid.Columns.FirstOrDefault(col => null != col.SortDirection);
			if (null != column) {
				IOrderedEnumerable<EntryRow> order;
				if (column == this.CommentColumn)
					order = this.Rows.OrderBy(row => row.Entry.Comment, StringComparer.CurrentCultureIgnoreCase);
				else if (column == this.FirstSeenColumn)
					order = this.Rows.OrderBy(row => row.Entry.Created);
				else if (column == this.LastSeenColumn)
					order = this.Rows.OrderBy(row => row.Entry.Expires);
				else
					order = this.Rows.OrderBy(row => row.Entry.Range.UsesIPv6).ThenBy(row => row.Entry.Range.Start).ThenBy(row => row.Entry.Range.End);
				var column_direction = column.SortDirection;
				IEnumerable<EntryRow> sorted;
				if (ListSortDirection.Descending != column_direction)
					sorted = order;
				else
					sorted = order.Reverse();
				EntryRow[] collection = sorted.ToArray();
				// Clearing and refilling the list keeps the same object that ItemsSource points
				// to, so the grid stays bound to it.
				this.Rows.Clear();
				this.Rows.AddRange(collection);
			}
			// A List raises no change notifications, so without this call the grid would keep
			// showing the old rows.
			this.EntryGrid.Items.Refresh();
			this.EntryGrid.UnselectAll();
			int at = 0;
			while (at < selection.Length) {
				EntryRow row;
				row = selection[at];
				this.EntryGrid.SelectedItems.Add(row);
				at++;
			}
			this.UpdateButtons();
		}
		
		private void OnPreviewKeyDown(object sender, KeyEventArgs e) {
			Action action;
			ModifierKeys modifiers = Keyboard.Modifiers;
			Key key = e.Key;
			// A key is mapped only when the modifiers match exactly. For example, Ctrl+Shift+S
			// does nothing.
			if (ModifierKeys.None == modifiers) {
				switch (key) {
				case Key.Insert:
					action = this.AddEntries;
					break;
				case Key.F2:
					action = this.EditSelected;
					break;
				case Key.Delete:
					action = this.DeleteSelected;
					break;
				default:
					action = null;
					break;
				}
			}
			else if (ModifierKeys.Control == modifiers) {
				switch (key) {
				case Key.A:
					action = this.EntryGrid.SelectAll;
					break;
				case Key.S:
					action = this.SaveAndClose;
					break;
				default:
					action = null;
					break;
				}
			}
			else {
				action = null;
			}
			Action toRun = action;
			// Keys with no mapped action are not marked handled, so they still reach the grid.
			if (null == toRun) return;
			toRun();
			e.Handled = true;
		}
		
		private void AddEntries() {
			var dialog_window = new AddressEditWindow(null, 2, null);
			bool? dialog_result = dialog_window.ShowDialog();
			// A result of false or null means the user cancelled.
			if (dialog_result != true) return;
			var array = dialog_window.ParsedEntries.Select(entry => new EntryRow(entry)).ToArray();
			this.Rows.AddRange(array);
			// The new rows are appended first, then sorted into place and selected.
			this.RefreshGrid(array);
		}
		
		private void DeleteSelected() {
			// The selection is copied to an array first, so the loop does not walk the live
			// SelectedItems collection while rows are being removed.
			var selected = this.EntryGrid.SelectedItems.Cast<EntryRow>().ToArray();
			int at = 0;
			while (at < selected.Length) {
				EntryRow removable;
				removable = selected[at];
				this.Rows.Remove(removable);
				at++;
			}
			this.RefreshGrid(Array.Empty<EntryRow>());
		}
		
		private void EditSelected() {
			if (1 != this.EntryGrid.SelectedItems.Count || !(this.EntryGrid.SelectedItem is EntryRow sel)) return;
			var dialog_window = new AddressEditWindow(new HostEntry[] { sel.Entry }, 2, null);
			bool? dialog_result = dialog_window.ShowDialog();
			if (dialog_result != true) return;
			// Only the first parsed entry replaces the edited row. Any further entries from the
			// dialog are ignored.
			var row = new EntryRow(dialog_window.ParsedEntries[0]);
			int index = this.Rows.IndexOf(sel);
			// This guards against the selected row no longer being in the list.
			if (0 > index) return;
			this.Rows[index] = row;
			this.RefreshGrid(new EntryRow[] { row });
		}
		
		private partial class EntryRow : List<string> {
			private HostEntry entry;
			
			public HostEntry Entry => this.entry;
		}
		
		// WPF event handlers
		
		private void OnSelectionChanged(object sender, SelectionChangedEventArgs e) {
			this.UpdateButtons();
		}
		
		private void OnSorting(object sender, DataGridSortingEventArgs e) {
			// Marking the event handled stops the DataGrid's built-in sort, so the order comes
			// only from RefreshGrid.
			e.Handled = true;
			bool sort = ListSortDirection.Ascending == e.Column.SortDirection;
			var columns = this.EntryGrid.Columns.GetEnumerator();
			try {
				while (columns.MoveNext()) {
					var column = columns.Current;
					column.SortDirection = default(ListSortDirection?);
				}
			} finally {
				if (null != columns) columns.Dispose();
			}
			// The sort direction toggles: ascending becomes descending, and a column with no
			// direction or a descending one becomes ascending.
			e.Column.SortDirection = sort ? ListSortDirection.Descending : ListSortDirection.Ascending;
			this.RefreshGrid(this.EntryGrid.SelectedItems.Cast<EntryRow>().ToArray());
		}
		
		private void OnGridDoubleClick(object sender, MouseButtonEventArgs e) {
			if (MouseButton.Left != e.ChangedButton) return;
			if (!(e.OriginalSource is DependencyObject o)) return;
			var row = ItemsControl.ContainerFromElement(this.EntryGrid, o);
			// Double-clicks on headers or on empty grid space are ignored, so only a click on a
			// row opens the editor.
			if (!(row is DataGridRow)) return;
			this.EditSelected();
		}
		
		private void OnSelectAllClick(object sender, RoutedEventArgs e) {
			this.EntryGrid.SelectAll();
		}
		
		private void OnEnableButtonClick(object sender, RoutedEventArgs e) {
			this.CloseWithResult(true);
		}
		
		private void OnEnableMenuItemClick(object sender, RoutedEventArgs e) {
			this.CloseWithResult(true);
		}
		
		/// <summary>
		/// Ctrl+S closes the dialog with the same true result as the enable button and the enable
		/// menu item.
		/// </summary>
		private void SaveAndClose() {
			this.CloseWithResult(true);
		}
	}
}

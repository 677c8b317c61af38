using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using rdpguard_ui;

namespace Configuration
{
	internal sealed partial class AccountsWindow : BaseDialog
	{
		/// <summary>
		/// Loads the address rules from the service
		/// </summary>
		private TimeoutWatcher<RouteGroup> loadRulesWatcher;

		/// <summary>
		/// Sends the address rules to the service
		/// </summary>
		private TimeoutWatcher<RouteGroup> saveRulesWatcher;

		/// <summary>
		/// Loads the username entries from the service
		/// </summary>
		private TimeoutWatcher<IdentifiedArgs> loadCredentialsWatcher;

		/// <summary>
		/// Sends the username entries to the service
		/// </summary>
		private TimeoutWatcher<IdentifiedArgs> saveCredentialsWatcher;

		/// <summary>
		/// Revision of the loaded list, sent back with the changes
		/// </summary>
		private string revision;

		/// <summary>
		/// true if the user wants to edit the usernames white/blacklists
		/// </summary>
		private readonly bool useUsernames;

		/// <summary>
		/// True when the entries have been loaded from the service
		/// </summary>
		private bool loaded;

		/// <summary>
		/// true if the current user has administrator rights
		/// </summary>
		private readonly bool isAdministrator = Privileges.IsAdministrator;

		/// <summary>
		/// A local copy of all currently loaded Entries
		/// </summary>
		private readonly List<LogonRecordView> entries = new List<LogonRecordView>();

		public AccountsWindow(bool use_usernames = false)
		{
			// useUsernames must be set before Init runs, because Init and every later step read it
			// to choose between address rules and usernames.
			useUsernames = use_usernames;
			InitializeComponent();
			// The watchers must exist before Init, because Init calls UpdateButtons, which reads
			// IsBusy, which reads all four watchers.
			CreateWatchers();
			Init();
			HookEvents();
		}

		/// <summary>
		/// True while a request to the service is pending
		/// </summary>
		private bool IsBusy
		{
			get
			{
				// Busy while any of the four load or save requests is pending. While busy, the
				// grid and all edit buttons stay disabled.
				return loadRulesWatcher.IsRunning || saveRulesWatcher.IsRunning || loadCredentialsWatcher.IsRunning || saveCredentialsWatcher.IsRunning;
			}
		}

		private GridColumn AccessColumn
		{
			get
			{
				return useUsernames ? GridColumn.UnblockDate : GridColumn.BlockDate;
			}
		}

		protected override string Subtitle
		{
			get
			{
				return useUsernames ? "white-and-blacklisting-usernames.htm" : "white-and-blacklisting.htm";
			}
		}

		protected override string NavigationUrl
		{
			get
			{
				return useUsernames ? AppResources.UsernameHelp.Url : AppResources.AddressHelp.Url;
			}
		}

		private void CreateWatchers()
		{
			// Each watcher subscribes to its MessageHub event only while running. Its result goes
			// to the matching On...Loaded/Saved method, and any error text goes to ShowMessage.
			loadRulesWatcher = new TimeoutWatcher<RouteGroup>(Dispatcher, handler => MessageHub.Snapshots += handler, handler => MessageHub.Snapshots -= handler, OnRulesLoaded, ShowMessage, null, null);
			saveRulesWatcher = new TimeoutWatcher<RouteGroup>(Dispatcher, handler => MessageHub.Cleared += handler, handler => MessageHub.Cleared -= handler, OnRulesSaved, ShowMessage, null, null);
			loadCredentialsWatcher = new TimeoutWatcher<IdentifiedArgs>(Dispatcher, handler => MessageHub.Identified += handler, handler => MessageHub.Identified -= handler, OnCredentialsLoaded, ShowMessage, null, null);
			saveCredentialsWatcher = new TimeoutWatcher<IdentifiedArgs>(Dispatcher, handler => MessageHub.Discovered += handler, handler => MessageHub.Discovered -= handler, OnCredentialsSaved, ShowMessage, null, null);
		}

		private void DisposeWatchers()
		{
			loadRulesWatcher.Dispose();
			saveRulesWatcher.Dispose();
			loadCredentialsWatcher.Dispose();
			saveCredentialsWatcher.Dispose();
		}

		/// <summary>
		/// Initialize the window with lists etc.
		/// </summary>
		private void Init()
		{
			// update window title
			Title = Strings.Localize(useUsernames ? "Usernames white and blacklisting policy" : "IP addresses white and blacklisting policy");
			TitleText.Text = Title;
			SubtitleText.Text = Strings.Localize(useUsernames ? "People who produce valid credentials from any of these sources always get access" : "These IP addresses always get access");

			// set logo
			ActiveIcon.Source = useUsernames ? RemoteIcon.Source : LocalIcon.Source;

			// username black/whitelists is much simpler than ip address lists
			EnabledColumn.Visibility = (useUsernames ? Visibility.Collapsed : Visibility.Visible);
			// Username mode hides the enabled column and shows the username and password columns.
			// Address mode does the opposite.
			UsernameColumn.Visibility = PasswordColumn.Visibility = (useUsernames ? Visibility.Visible : Visibility.Collapsed);

			if (useUsernames)
			{
				// Header column values
				LabelColumn.Header = Strings.Localize("Username");
				SecondaryColumn.Header = Strings.Localize("Password (optional)");
				// A star width of 2 gives the label column twice the share of each other star
				// column.
				LabelColumn.Width = new DataGridLength(2, DataGridLengthUnitType.Star);
				SecondaryColumn.Width = new DataGridLength(65);
				DetailsColumn.Width = new DataGridLength(70);
			}

			// The notice shows only when the current user is not an administrator. The same flag
			// is also passed to every entry view.
			ReadOnlyNotice.Visibility = isAdministrator ? Visibility.Collapsed : Visibility.Visible;

			// Items
			AccountsGrid.ItemsSource = entries;

			UpdateButtons();
		}

		private void HookEvents()
		{
			// Service updates
			MessageHub.Connected += OnConnected;

			Loaded += OnLoaded;
			Closed += OnClosed;
			RetryLink.Click += OnRetryClick;
			RefreshLink.Click += OnRefreshClick;
			AccountsGrid.SelectionChanged += OnSelectionChanged;
			AccountsGrid.MouseDoubleClick += OnGridDoubleClick;
			PreviewKeyDown += OnPreviewKeyDown;
			AddButton.Click += OnAddClick;
			AddMenuItem.Click += OnAddMenuClick;
			EditButton.Click += OnEditClick;
			EditMenuItem.Click += OnEditMenuClick;
			DeleteButton.Click += OnDeleteClick;
			DeleteMenuItem.Click += OnDeleteMenuClick;
			SaveButton.Click += OnSaveClick;
		}

		/// <summary>
		/// Entries have arrived, the list can be edited
		/// </summary>
		private void OnDataLoaded()
		{
			loaded = true;
			MessageText.Text = string.Empty;
			// A null argument clears the selection after the fresh load.
			Refresh(null);
		}

		private void ShowMessage(string message)
		{
			MessageText.Text = message;
			UpdateButtons();
		}

		/// <summary>
		/// Request the entries from the service
		/// </summary>
		private void Reload()
		{
			// Loading happens at most once per window. A later reconnect therefore never
			// overwrites entries the user has already edited locally.
			if (IsBusy || loaded)
			{
				return;
			}

			if (!MessageHub.IsRunning)
			{
				ShowMessage(Strings.Localize(StringDecoder.Decode(10795)));
				return;
			}

			MessageText.Text = Strings.Localize(StringDecoder.Decode(10812));

			if (useUsernames)
			{
				// Username mode loads through loadCredentialsWatcher. Address mode loads through
				// loadRulesWatcher. The 20 is passed to the watcher unchanged.
				loadCredentialsWatcher.Start(MessageHub.SendSnapshot, 20);
			}
			else
			{
				loadRulesWatcher.Start(MessageHub.SendBye, 20);
			}

			UpdateButtons();
		}

		/// <summary>
		/// Send the edited entries to the service
		/// </summary>
		private void Save()
		{
			// Checking IsEnabled makes Ctrl+S follow the same rules as the button: nothing loaded,
			// or a request still pending, means no save.
			if (!SaveButton.IsEnabled)
			{
				return;
			}

			// Save, add, edit and remove all stop silently when TryOpenHelp returns false.
			if (!TryOpenHelp(AccessColumn, 0))
			{
				return;
			}

			if (!MessageHub.IsRunning)
			{
				ShowMessage(Strings.Localize(StringDecoder.Decode(10692)));
				return;
			}

			MessageText.Text = Strings.Localize(StringDecoder.Decode(10729));

			// The request goes through the watcher, so the success handler closes the window and a
			// failure is shown in MessageText.
			if (useUsernames)
			{
				saveCredentialsWatcher.Start(SendCredentials, 20);
			}
			else
			{
				saveRulesWatcher.Start(SendRoutes, 20);
			}

			UpdateButtons();
		}

		private void OnConnected(object sender, EventArgs e)
		{
			// BeginInvoke moves the reload onto this window's dispatcher, whichever thread raises
			// Connected.
			Dispatcher.BeginInvoke(new Action(ReloadIfVisible));
		}

		private void AddEntry()
		{
			if (!AddButton.IsEnabled)
			{
				return;
			}

			if (!TryOpenHelp(AccessColumn, 0))
			{
				return;
			}

			// A null entry means the editor was cancelled.
			LogonRecordView entry = ShowEditor(null);

			if (entry == null)
			{
				return; // cancelled
			}

			entries.Add(entry);
			Refresh(entry);
		}

		private void EditEntry()
		{
			if (!EditButton.IsEnabled)
			{
				return;
			}

			// Requires a selected LogonRecordView. When nothing is selected, the method returns
			// before any dialog opens.
			if (!(AccountsGrid.SelectedItem is LogonRecordView entry))
			{
				return;
			}

			if (!TryOpenHelp(AccessColumn, 0))
			{
				return;
			}

			LogonRecordView new_entry = ShowEditor(entry);

			if (new_entry == null)
			{
				return; // cancelled
			}

			// The edited entry keeps its position in the list. The editor returns a new view
			// object, so the old one stays untouched if anything fails.
			entries[entries.IndexOf(entry)] = new_entry;
			Refresh(new_entry);
		}

		private LogonRecordView ShowEditor(LogonRecordView entry_to_edit)
		{
			if (useUsernames)
			{
				LoginDialog edit_entry = new LoginDialog(entry_to_edit != null ? entry_to_edit.Credentials : null);

				if (!edit_entry.ShowDialog().GetValueOrDefault())
				{
					return null;
				}

				// New and edited username entries are always created unrestricted.
				return new LogonRecordView(null, edit_entry.CredentialsModel, isAdministrator, false);
			}
			else
			{
				// IsRestricted comes from the entry being edited. A new entry starts with false.
				ConnectionEditorWindow edit_entry = new ConnectionEditorWindow(entry_to_edit != null ? entry_to_edit.Target : null, entry_to_edit != null ? entry_to_edit.IsRestricted : false);

				if (!edit_entry.ShowDialog().GetValueOrDefault())
				{
					return null;
				}

				return new LogonRecordView(edit_entry.Connection, null, isAdministrator, entry_to_edit != null ? entry_to_edit.IsRestricted : false);
			}
		}

		private void RemoveEntries()
		{
			if (!DeleteButton.IsEnabled)
			{
				return; // button not enabled
			}

			if (!TryOpenHelp(AccessColumn, 0))
			{
				return;
			}

			// The selection is copied first, because removing items changes SelectedItems while
			// the loop runs.
			var selected_items = AccountsGrid.SelectedItems.Cast<LogonRecordView>().ToArray();

			for (int i = 0; i < selected_items.Length; i++)
			{
				LogonRecordView entry = selected_items[i];

				// remove it from GUI
				entries.Remove(entry);
			}

			// GUI
			Refresh(null);
		}

		/// <summary>
		/// Update the GUI and lists etc
		/// </summary>
		private void Refresh(LogonRecordView entry_to_select)
		{
			// entries is a plain List with no change notification, so the grid must be refreshed
			// by hand after every change.
			AccountsGrid.Items.Refresh();
			AccountsGrid.SelectedItem = entry_to_select;

			if (entry_to_select != null)
			{
				AccountsGrid.ScrollIntoView(entry_to_select);
			}

			UpdateButtons();
		}

		/// <summary>
		/// Update GUI depending on the current state
		/// </summary>
		private void UpdateButtons()
		{
			// Editing is allowed only after a successful load and while no request is pending.
			// Edit needs exactly one selected row; delete needs at least one.
			bool can_edit = loaded && !IsBusy;
			int count = AccountsGrid.SelectedItems.Count;

			// list
			AccountsGrid.IsEnabled = loaded && !IsBusy;

			// left side buttons
			AddButton.IsEnabled = AddMenuItem.IsEnabled = can_edit;
			EditButton.IsEnabled = EditMenuItem.IsEnabled = (can_edit && count == 1);
			DeleteButton.IsEnabled = DeleteMenuItem.IsEnabled = (can_edit && count > 0);

			SaveButton.IsEnabled = can_edit;

			// Status label while nothing has been loaded
			StatusText.Visibility = (!loaded && !IsBusy) ? Visibility.Visible : Visibility.Collapsed;

			MessageText.Visibility = string.IsNullOrEmpty(MessageText.Text) ? Visibility.Collapsed : Visibility.Visible;
		}

		/// <summary>
		/// Load list into user interface
		/// </summary>
		private void OnRulesLoaded(RouteGroup current_settings)
		{
			entries.Clear();

			// The revision from the load is sent back unchanged with SendRules or SendPolicies.
			revision = current_settings.Name;

			// Add items to local list, this will update the user interface
			entries.AddRange((current_settings.Routes ?? Array.Empty<Route>()).Select(a => new LogonRecordView(Route.Parse(a.ToXml()), null, isAdministrator, false)));

			OnDataLoaded();
		}

		private void OnRulesSaved(RouteGroup current_settings)
		{
			// A successful save closes the dialog with a true result. Nothing is reloaded.
			CloseWithResult(true);
		}

		private void OnCredentialsLoaded(IdentifiedArgs current_settings)
		{
			// Load list into user interface
			entries.Clear();

			revision = current_settings.Label;

			// Add items to local list, this will update the user interface
			entries.AddRange((current_settings.Configs ?? Array.Empty<Credentials>()).Select(a => new LogonRecordView(null, Credentials.FromXml(a.ToXml()), isAdministrator, false)));

			OnDataLoaded();
		}

		private void OnCredentialsSaved(IdentifiedArgs current_settings)
		{
			CloseWithResult(true);
		}

		private void SendCredentials()
		{
			MessageHub.SendPolicies(entries.Select(a => a.Credentials).ToArray(), revision);
		}

		private void SendRoutes()
		{
			MessageHub.SendRules(entries.Select(a => a.Target).ToArray(), revision);
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			Reload();
		}

		private void OnClosed(object sender, EventArgs e)
		{
			// The window detaches from the hub's Connected event and disposes its watchers.
			// Otherwise the hub would keep calling into a closed window.
			MessageHub.Connected -= OnConnected;
			DisposeWatchers();
		}

		private void OnRetryClick(object sender, RoutedEventArgs e)
		{
			Reload();
		}

		private void OnRefreshClick(object sender, RoutedEventArgs e)
		{
			TryOpenHelp(AccessColumn, 0);
		}

		private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UpdateButtons();
		}

		private void OnGridDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton != MouseButton.Left)
			{
				return;
			}

			if (!(e.OriginalSource is DependencyObject hit_dependency_object))
			{
				return;
			}

			// Only a double click inside a row edits. Clicks on the header or on empty grid space
			// are ignored.
			if (ItemsControl.ContainerFromElement(AccountsGrid, hit_dependency_object) is DataGridRow)
			{
				// double click on an item edits it
				EditEntry();
			}
		}

		private void OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Ctrl+S is checked before the modifier filter. All other shortcuts work only with no
			// modifier key held.
			if (Keyboard.Modifiers == ModifierKeys.Control && (e.Key == Key.S))
			{
				Save();
				e.Handled = true;
				return;
			}
			else if (Keyboard.Modifiers != ModifierKeys.None)
			{
				return; // only accept something if no modifier key is active (alt tab, control etc)
			}

			switch (e.Key)
			{
				case Key.Insert:
					AddEntry();
					e.Handled = true;
					break;

				case Key.F2:
					EditEntry();
					e.Handled = true;
					break;

				case Key.Delete:
					{
						RemoveEntries();
						e.Handled = true;
						break;
					}
			}
		}

		private void OnAddClick(object sender, RoutedEventArgs e)
		{
			// Add button
			AddEntry();
		}

		private void OnAddMenuClick(object sender, RoutedEventArgs e)
		{
			// Add menu item
			AddEntry();
		}

		private void OnEditClick(object sender, RoutedEventArgs e)
		{
			// Edit button
			EditEntry();
		}

		private void OnEditMenuClick(object sender, RoutedEventArgs e)
		{
			// edit menu item
			EditEntry();
		}

		private void OnDeleteClick(object sender, RoutedEventArgs e)
		{
			// Delete button
			RemoveEntries();
		}

		private void OnDeleteMenuClick(object sender, RoutedEventArgs e)
		{
			// Delete menu item
			RemoveEntries();
		}

		private void OnSaveClick(object sender, RoutedEventArgs e)
		{
			Save();
		}

		private void ReloadIfVisible()
		{
			// A Connected event for a window that is not shown does not trigger a load.
			if (IsVisible)
			{
				Reload();
			}
		}
	}
}

/*
 * Drives the main dashboard window. It builds the view model from the saved sort order and wires
 * every menu item, link, grid and tray event to a handler. Most commands go through ExecuteAction,
 * RunAction or RunAddressAction, which gate them with TryOpenHelp and pass them to the view
 * model's BeginOperation. Lasting UI choices (side panel, event log window, tray icon, sort order)
 * live in AppSettings2.Instance: each toggle writes the setting, saves, then calls an Update
 * method that rebuilds the UI from it, and OnFlushed reruns those Update methods after a reset.
 * Closing either hides the window to the tray or, once Exit has set exitRequested, tears down the
 * event log window, MessageHub subscriptions, view model and tray icon.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using rdpguard_ui;
using WF = System.Windows.Forms;

namespace Configuration
{
	internal sealed partial class MainWindow3 : BaseDialog
	{
		/// <summary>
		/// Created once in the constructor and disposed in OnClosed; it is also the window's
		/// DataContext, so XAML bindings read from it.
		/// </summary>
		private readonly DashboardViewModel viewModel;

		/// <summary>
		/// Created lazily by ShowTrayIcon the first time the icon must be shown, and disposed
		/// together with its context menu in OnClosed; null means no icon exists yet.
		/// </summary>
		private TrayIconComponent trayIcon;
		/// <summary>
		/// Non-null only while the event log window is open; OnEventLogClosed resets it to null so
		/// UpdateEventLogWindow creates a fresh window next time.
		/// </summary>
		private EventLogWindow eventLogWindow;

		/// <summary>
		/// Set only by Exit; it lets OnClosing close the window for real instead of diverting it to
		/// the tray when SilentSetting is on.
		/// </summary>
		private bool exitRequested;
		/// <summary>
		/// True while the window is hidden to the tray; UpdateTrayIcon keeps the icon visible in
		/// that state even when VerboseSetting is off, so the window can still be restored.
		/// </summary>
		private bool hiddenToTray;

		protected override string Subtitle { get { return StringDecoder.dna(40751); } }

		/// <summary>
		/// Rows the grid context menu acts on. It starts as an empty array, not null, so the Length
		/// checks in the context menu handlers need no null test.
		/// </summary>
		private TimeoutWatcher[] contextAddresses = Array.Empty<TimeoutWatcher>();

		public MainWindow3()
		{
			// InitializeComponent must run first so the named XAML elements used by
			// InitializeMenus and AttachHandlers exist.
			InitializeComponent();

			// The view model starts with the stored BlockListSortOrder (held in LogLevel), the
			// same value ApplySavedSortOrder later shows on the column headers.
			viewModel = new DashboardViewModel(AppSettings2.Instance.LogLevel);

			DataContext = viewModel;

			// Menus are set up before handlers are attached, so the IsChecked values set here
			// raise no Click handlers.
			InitializeMenus();
			AttachHandlers();
		}

		private TrayIconComponent CreateTrayIcon()
		{
			// The loaded icon is disposed when this block ends, on both the success path and the
			// failure path.
			using (System.Drawing.Icon icon = EmbeddedIconLoader.LoadEmbeddedIcon())
			{
				var component = new TrayIconComponent();

				try
				{
					component.Icon = icon;
					component.Text = StringDecoder.dna(40797);

					// The tray menu has two items, show/toggle (Ctrl+M) and exit (Ctrl+Q), which
					// call the same ToggleWindow and Exit paths as the window's own controls.
					var menu = new DpiAwareContextMenu();
					menu.ReplaceItems = new WF.ToolStripItem[]
					{
						new ScalableMenuItem(ShowIcon.Source) { Text = Strings.ResourceText04, ShortcutKeys = WF.Keys.M | WF.Keys.Control, ClickHandler = OnTrayShowClick },
						new ScalableMenuItem(ExitIcon.Source) { Text = Strings.ResourceText01, ShortcutKeys = WF.Keys.Q | WF.Keys.Control, ClickHandler = OnTrayExitClick },
					};
					component.ContextMenu = menu;

					component.MouseClick = OnTrayIconMouseClick;

					return component;
				}
				catch
				{
					// On any failure while building, the menu and the component are disposed
					// before rethrowing, so a half-built tray icon is never kept; ShowTrayIcon
					// catches the exception.
					if (component.ContextMenu != null)
						component.ContextMenu.Dispose();

					component.Dispose();
					throw;
				}
			}
		}

		/// <summary>
		/// Returns false only when creating or updating the icon threw; that failure is logged and
		/// reported instead of propagated. Hiding never creates an icon: with show false and no
		/// icon yet, nothing happens and true is returned.
		/// </summary>
		private bool ShowTrayIcon(bool show)
		{
			try
			{
				if (show && trayIcon == null)
					trayIcon = CreateTrayIcon();

				if (trayIcon != null)
					trayIcon.Visible = show;

				return true;
			}
			catch (Exception ex)
			{
				Logger.Log(StringDecoder.dna(40810), ex);
				Diagnostics2.rt(string.Format(StringDecoder.dna(40816), ex));
				return false;
			}
		}

		private void InitializeMenus()
		{
			// RemoveMenuItem is taken out of the main menu for good at startup.
			MainMenu.Items.Remove(RemoveMenuItem);

			// Attaches window snapping with both flags set, before the window is shown.
			WindowSnapper.Attach(this, true, true);

			UpdateSidePanel();

			// FilterOption9MenuItem is offered only when CultureHelper reports a fixed culture;
			// otherwise it is collapsed and takes no space.
			FilterOption9MenuItem.Visibility = CultureHelper.IsFixedCulture ? Visibility.Visible : Visibility.Collapsed;

			UpdateRegionMenu();
			UpdateTrayIcon();
		}

		private void AttachHandlers()
		{
			// Handlers are attached once, here, and the ones on the static MessageHub are removed
			// again in OnClosed so the hub does not keep calling a closed window.
			AddKeyBindings();

			// Registers OnActivationRequested with SingleInstance, so an activation request is
			// routed to RestoreWindow.
			SingleInstance.dei(OnActivationRequested);
			MessageHub.Flushed += OnFlushed;

			Loaded += OnLoaded;
			Closing += OnClosing;
			Closed += OnClosed;
			StateChanged += OnStateChanged;

			ExitMenuItem.Click += OnExitClick;
			ToggleSidePanelMenuItem.Click += OnToggleSidePanelClick;
			StartupMenuItem.Click += OnStartupClick;
			SidePanelBorder.MouseLeftButtonDown += OnSidePanelMouseDown;
			ShowWindowMenuItem.Click += OnShowWindowClick;

			FilterAllMenuItem.Click += OnFilterAllClick;
			FilterOption1MenuItem.Click += OnFilterOption1Click;
			FilterOption2MenuItem.Click += OnFilterOption2Click;
			FilterWhitelistMenuItem.Click += OnFilterWhitelistClick;
			FilterOption8MenuItem.Click += OnFilterOption8Click;
			FilterOption7MenuItem.Click += OnFilterOption7Click;
			FilterOption3MenuItem.Click += OnFilterOption3Click;
			FilterOption4MenuItem.Click += OnFilterOption4Click;
			FilterOption5MenuItem.Click += OnFilterOption5Click;
			FilterOption6MenuItem.Click += OnFilterOption6Click;
			FilterOption9MenuItem.Click += OnFilterOption9Click;

			ViewMenuItem.SubmenuOpened += OnViewSubmenuOpened;
			ProtocolsMenuItem.SubmenuOpened += OnProtocolsSubmenuOpened;
			ColumnsOption2MenuItem.Click += OnPauseClick;
			ColumnsOption3MenuItem.Click += OnRetryClick;
			ToolsMenuItem.Click += OnStopClick;
			ViewOption1MenuItem.Click += OnEnableProtectionClick;
			ViewOption2MenuItem.Click += OnDisableProtectionClick;
			StatusText.MouseLeftButtonUp += OnStatusTextMouseUp;
			ViewOption3MenuItem.Click += OnPauseProtectionClick;
			ViewOption4MenuItem.Click += OnResumeProtectionClick;

			RefreshButton.Click += OnRefreshClick;
			ClearButton.Click += OnClearClick;

			// Hyperlink and button clicks are caught as routed events on the grid and the protocol
			// list, so one handler serves every row or item template without wiring each element.
			blockedGrid.AddHandler(Hyperlink.ClickEvent, new RoutedEventHandler(OnGridHyperlinkClick));
			ProtocolsList.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnProtocolButtonClick));
			// ItemNotified keeps contextAddresses in step with the grid selection for mouse-opened
			// context menus; keyboard-opened menus refresh it in OnGridContextMenuOpening.
			blockedGrid.ItemNotified += OnGridItemNotified;
			blockedGrid.Loaded += OnGridLoaded;
			blockedGrid.Sorting += OnGridSorting;
			blockedGrid.ContextMenuOpening += OnGridContextMenuOpening;
			GridContextMenu.Opened += OnGridContextMenuOpened;

			ContextUnblockMenuItem.Click += OnContextUnblockClick;
			ContextUnblockWhitelistMenuItem.Click += OnContextUnblockWhitelistClick;
			ContextOption1MenuItem.Click += OnContextCategoryClick;
			ContextBlacklistMenuItem.Click += OnContextBlacklistClick;
			ContextCopyMenuItem.Click += OnContextCopyClick;
			ContextOption5MenuItem.Click += OnContextOpenClick;

			RangeRadioButton1.Click += OnRange1Click;
			RangeRadioButton2.Click += OnRange2Click;
			RangeRadioButton3.Click += OnRange3Click;
			RangeRadioButton4.Click += OnRange4Click;

			// Several controls share a handler: ViewOption8MenuItem, ApplyButton and SettingsLink
			// all call EditFilter, and ViewOption9MenuItem and OpenLink1 both open the BlockDate
			// accounts dialog.
			ViewOption7MenuItem.Click += OnClearAllClick;
			ViewOption5MenuItem.Click += OnShowHostsClick;
			ViewOption6MenuItem.Click += OnShowHostsAlertClick;
			ViewOption8MenuItem.Click += OnEditFilterClick;
			ViewOption9MenuItem.Click += OnGeneralSettingsClick;

			OpenLink1.Click += OnGeneralSettingsClick;
			OpenLink2.Click += OnOpenLink2Click;
			ImportMenuItem.Click += OnImportClick;
			ExportMenuItem.Click += OnExportClick;
			ApplyButton.Click += OnEditFilterClick;
			SettingsLink.Click += OnEditFilterClick;
			DetailsLink.Click += OnDetailsLinkClick;

			ToolsOption1MenuItem.Click += OnToolsOption1Click;
			ToolsOption2MenuItem.Click += OnToolsOption2Click;
			HelpOption1MenuItem.Click += OnHomePageClick;
			HelpOption2MenuItem.Click += OnHelpOption2Click;
			HelpOption3MenuItem.Click += OnCheckForUpdatesClick;

			// SupportLink and HelpOption3MenuItem both end in CheckForUpdates, and ExtraLink
			// shares the home page handler with HelpOption1MenuItem.
			SupportLink.Click += OnCheckForUpdatesClick;
			WebsiteLink.Click += OnWebsiteLinkClick;
			NavigateLink.RequestNavigate += OnNavigateLinkRequestNavigate;

			ExtraLink.Click += OnHomePageClick;
			HelpLink.Click += OnHelpLinkClick;
			ClearMenuItem.Click += OnClearMenuItemClick;

			AboutMenuItem.Click += OnAboutClick;
		}

		/// <summary>
		/// Gated by TryOpenHelp for GridColumn.Attempts. After the modal MainWindow2 closes, a
		/// heartbeat goes to MessageHub, but only if it is still running at that moment.
		/// </summary>
		private void CheckForUpdates()
		{
			if (!TryOpenHelp(GridColumn.Attempts, 0))
				return;

			RunAction(() =>
			{
				new MainWindow2().ShowDialog();

				if (MessageHub.IsRunning)
					MessageHub.SendHeartbeat();
			});
		}

		private void AddKeyBindings()
		{
			// F1 opens AppResources.sw, the same link as ToolsOption1MenuItem. DelegateCommand is
			// always executable, so the key works in every window state.
			InputBindings.Add(new KeyBinding(new DelegateCommand(() => OpenLink(AppResources.sw)), new KeyGesture(Key.F1)));
		}

		private void RunAction(Action action)
		{
			// Every queued action goes through the view model's BeginOperation, with ShowWarning
			// passed as the message callback it receives.
			viewModel.BeginOperation(action, ShowWarning);
		}

		/// <summary>
		/// Same as RunAction, but first gated by TryOpenHelp for GridColumn.Address; when that
		/// returns false the action is dropped without running.
		/// </summary>
		private void RunAddressAction(Action action)
		{
			if (TryOpenHelp(GridColumn.Address, 0))
				RunAction(action);
		}

		/// <summary>
		/// Central dispatcher used by menu handlers and callable from outside the class. It reuses
		/// GridColumn values as action kinds, and code is read only for GridColumn.Protocol. For
		/// example, ExecuteAction(GridColumn.Protocol, 3) queues EditProtocol((Protocol)3), while
		/// code 11 does nothing; kinds not listed are ignored.
		/// </summary>
		internal void ExecuteAction(GridColumn kind, int code = 0)
		{
			switch (kind)
			{
				case GridColumn.Port:
					if (TryOpenHelp(kind, 0))
						RunAction(EditStorage);
					break;
				case GridColumn.Country:
				// Country and Status share one path; only Status asks ShowHosts for the alert
				// list.
				case GridColumn.Status:
					RunAction(() => ShowHosts(kind == GridColumn.Status));
					break;
				case GridColumn.BlockDate:
					RunAction(() => new AccountsWindow(false).ShowDialog());
					break;
				case GridColumn.UnblockDate:
					RunAction(() => new AccountsWindow(true).ShowDialog());
					break;
				case GridColumn.Attempts:
					CheckForUpdates();
					break;
				case GridColumn.LastSeen:
					// Unlike most cases this opens its dialog directly, not through RunAction, and
					// the window receives whether MessageHub is currently stopped.
					new SupportRequestWindow(!MessageHub.IsRunning) { Owner = this }.ShowDialog();
					break;
				case GridColumn.Rule:
					SetEventLogVisible(true);
					break;
				case GridColumn.Protocol:
					if (code != 11)
						RunAction(() => EditProtocol((Protocol)code));
					break;
			}
		}

		/// <summary>
		/// Sends a request to the running service and returns at once; the reply comes back through
		/// the Lookup or Fetch event, whose handler removes itself and shows the list. When
		/// MessageHub is not running, only an information box is shown.
		/// </summary>
		private void ShowHosts(bool alert)
		{
			if (!MessageHub.IsRunning)
			{
				MessageBox.Show(this, Strings.Localize(StringDecoder.dna(40762)), Title, MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}

			try
			{
				if (alert)
				{
					// Removing before adding means repeated clicks never stack handlers, so one
					// reply opens at most one list window.
					MessageHub.Fetch -= OnHostsFetched;
					MessageHub.Fetch += OnHostsFetched;
					MessageHub.SendFlush();
				}
				else
				{
					MessageHub.Lookup -= OnHostsLookedUp;
					MessageHub.Lookup += OnHostsLookedUp;
					MessageHub.SendEmpty();
				}
			}
			catch (Exception ex)
			{
				// If sending fails, the handler added just before is removed again, so a later,
				// unrelated reply cannot open a list.
				if (alert)
					MessageHub.Fetch -= OnHostsFetched;
				else
					MessageHub.Lookup -= OnHostsLookedUp;

				MessageBox.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// One-shot handler: it unsubscribes on the first reply and marshals to the UI thread,
		/// since the window may only be touched there.
		/// </summary>
		private void OnHostsLookedUp(object sender, HostListMessage e)
		{
			MessageHub.Lookup -= OnHostsLookedUp;
			RunOnUiThread(() => ShowEntryList(e.Hosts, false));
		}

		private void OnHostsFetched(object sender, HostListMessage e)
		{
			MessageHub.Fetch -= OnHostsFetched;
			RunOnUiThread(() => ShowEntryList(e.Hosts, true));
		}

		private void ShowEntryList(HostEntry[] hosts, bool alert)
		{
			// The reply may arrive after the window has closed or before it has loaded; in that
			// case the list is dropped.
			if (!IsLoaded)
				return;

			new EntryListWindow2(hosts, alert).ShowDialog();
		}

		/// <summary>
		/// Opens the storage options for the active profile, but only while the service is running,
		/// a profile is active and the service can be restarted. Profile.Storage is read before the
		/// dialog so that after OK the view model learns whether storage changed, compared with !=;
		/// the profile is applied with that flag.
		/// </summary>
		private void EditStorage()
		{
			if (!MessageHub.IsRunning || viewModel.ActiveProfile == null || !viewModel.CanRestartService)
			{
				MessageBox.Show(this, Strings.Localize(StringDecoder.dna(40655)), Strings.Localize(StringDecoder.dna(40663)), MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}

			SettingsProfile profile = viewModel.ActiveProfile;
			ValueSet storage = profile.Storage;

			if (!new OptionsWindow3(profile).ShowDialog().GetValueOrDefault())
				return;

			SessionEvents.dep();
			UpdateTrayIcon();
			viewModel.ApplyProfile(profile, storage != profile.Storage);
		}

		/// <summary>
		/// Edits one policy of the active profile through a dialog chosen by protocol. The unsigned
		/// cast rejects negative values and values above 12 in one test.
		/// </summary>
		private void EditProtocol(Protocol protocol)
		{
			if ((uint)protocol > 12u)
				return;

			if (!TryOpenHelp(GridColumn.Protocol, (int)protocol))
				return;

			// The title is needed before the service check because the information box below uses
			// it; unmatched values fall to the default title.
			string title;
			switch (protocol)
			{
				case Protocol.kr: title = Strings.Localize(StringDecoder.dna(40673)); break;
				case Protocol.ks: title = Strings.Localize(StringDecoder.dna(40703)); break;
				case Protocol.kt: title = Strings.Localize(StringDecoder.dna(40587)); break;
				case Protocol.ku: title = Strings.Localize(StringDecoder.dna(40583)); break;
				case Protocol.kv: title = Strings.Localize(StringDecoder.dna(40605)); break;
				case Protocol.kx: title = Strings.FormatString(Strings.Localize(StringDecoder.dna(40616)), new object[] { StringDecoder.dna(40615) }); break;
				case Protocol.ky: title = Strings.FormatString(Strings.Localize(StringDecoder.dna(40616)), new object[] { StringDecoder.dna(40632) }); break;
				case Protocol.kw: title = Strings.FormatString(Strings.Localize(StringDecoder.dna(40616)), new object[] { StringDecoder.dna(40637) }); break;
				case Protocol.lb: title = Strings.Localize(StringDecoder.dna(40630)); break;
				case Protocol.lc: title = StringDecoder.dna(40524); break;
				case Protocol.la: title = Strings.Localize(StringDecoder.dna(40516)); break;
				case Protocol.ld: title = Strings.Localize(StringDecoder.dna(40535)); break;
				default: title = Strings.Localize(StringDecoder.dna(40547)); break;
			}

			// Checked before the dialog opens and again after it closes, because the service state
			// or active profile can change while the modal dialog is open.
			if (!MessageHub.IsRunning || viewModel.ActiveProfile == null || !viewModel.CanRestartService)
			{
				MessageBox.Show(this, Strings.Localize(StringDecoder.dna(40575)), title, MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}

			SettingsProfile profile = viewModel.ActiveProfile;

			// Protocol.lc opens no dialog: it replaces AuthPolicy with a new EmptySetting whose
			// Enabled flag is the opposite of the current one, and applies that immediately.
			if (protocol == Protocol.lc)
			{
				profile.AuthPolicy = new EmptySetting { Enabled = !profile.AuthPolicy.Enabled };
				viewModel.ApplyProfile(profile, false);
				return;
			}

			BaseDialog dialog;
			switch (protocol)
			{
				case Protocol.kr: dialog = new ConfigWindow(profile.LoggingOptions); break;
				case Protocol.ks: dialog = new GeneralSettingsWindow(profile.RetryPolicy); break;
				case Protocol.kt: dialog = new OptionsWindow2(profile.TimeoutPolicy); break;
				case Protocol.ku: dialog = new EntryListWindow(profile.BufferPolicy); break;
				case Protocol.kv: dialog = new SettingsWindow(profile.CompressionPolicy); break;
				// ConfigurationWindow serves kx, ky and kw, so the result is later routed by the
				// runtime type of its Target, not by the protocol.
				case Protocol.kx: dialog = new ConfigurationWindow(profile.ProxyPolicy); break;
				case Protocol.ky: dialog = new ConfigurationWindow(profile.HeaderPolicy); break;
				case Protocol.kw: dialog = new ConfigurationWindow(profile.EncryptionPolicy); break;
				case Protocol.lb: dialog = new ServiceSettingsWindow(profile.MetricsPolicy); break;
				case Protocol.la: dialog = new SettingsDialog(profile.MonitoringPolicy); break;
				case Protocol.ld: dialog = new ListOptionsWindow(profile.RoutingPolicy); break;
				default: dialog = new ConfigurationWindow2(profile.CookiePolicy); break;
			}

			if (!dialog.ShowDialog().GetValueOrDefault())
				return;

			if (!MessageHub.IsRunning || viewModel.ActiveProfile == null || !viewModel.CanRestartService)
			{
				MessageBox.Show(this, Strings.Localize(StringDecoder.dna(40452)), dialog.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			// The profile is read again after the dialog, so the edit is written into whatever
			// profile is active now, not the one captured before the dialog.
			profile = viewModel.ActiveProfile;

			if (dialog is ConfigWindow configWindow)
				profile.LoggingOptions = configWindow.Config;
			else if (dialog is GeneralSettingsWindow generalSettingsWindow)
				profile.RetryPolicy = generalSettingsWindow.Config;
			else if (dialog is OptionsWindow2 optionsWindow)
				profile.TimeoutPolicy = optionsWindow.Options;
			else if (dialog is EntryListWindow entryListWindow)
				profile.BufferPolicy = entryListWindow.Settings;
			else if (dialog is SettingsWindow settingsWindow)
				profile.CompressionPolicy = settingsWindow.Config;
			else if (dialog is ConfigurationWindow2 configurationWindow2)
				profile.CookiePolicy = configurationWindow2.Config;
			else if (dialog is ServiceSettingsWindow serviceSettingsWindow)
				profile.MetricsPolicy = serviceSettingsWindow.Config;
			else if (dialog is SettingsDialog settingsDialog)
				profile.MonitoringPolicy = settingsDialog.Options;
			else if (dialog is ListOptionsWindow listOptionsWindow)
				profile.RoutingPolicy = listOptionsWindow.Options;
			else if (dialog is ConfigurationWindow configurationWindow)
			{
				// A Target that is none of the three setting types leaves the profile unchanged,
				// but it is still applied below.
				ProbeBase target = configurationWindow.Target;

				if (target is TargetKindSetting targetKind)
					profile.ProxyPolicy = targetKind;
				else if (target is ProtocolSetting protocolSetting)
					profile.HeaderPolicy = protocolSetting;
				else if (target is ActionSetting actionSetting)
					profile.EncryptionPolicy = actionSetting;
			}

			// false is passed as the second argument here, unlike EditStorage, which passes
			// whether storage changed.
			viewModel.ApplyProfile(profile, false);
		}

		/// <summary>
		/// Queued from OnActivationRequested; it clears the tray-hidden state before showing the
		/// window so UpdateTrayIcon can hide the icon again when VerboseSetting is off.
		/// </summary>
		private void RestoreWindow()
		{
			hiddenToTray = false;
			BringToFront();
			UpdateTrayIcon();
		}

		private void OnClosing(object sender, CancelEventArgs e)
		{
			// With SilentSetting on, closing the window (title bar, Alt+F4) only hides it to the
			// tray; only Exit, which sets exitRequested first, gets past this. If the tray icon
			// cannot be shown, the close is still cancelled and the window stays visible.
			if (!exitRequested && AppSettings2.Instance.SilentSetting.BoolValue)
			{
				e.Cancel = true;
				MinimizeToTray();
				return;
			}

			// Unsubscribing before OnClosed closes the log window stops OnEventLogClosed from
			// saving AutoRepairSetting as false, so a log window that was open at exit is restored
			// on the next start.
			if (eventLogWindow != null)
				eventLogWindow.Closed -= OnEventLogClosed;
		}

		private void OnClosed(object sender, EventArgs e)
		{
			// Closing the main window cleans up in order: owned log window, static MessageHub
			// subscriptions, view model, then the tray icon and its menu.
			if (eventLogWindow != null)
				eventLogWindow.Close();

			eventLogWindow = null;

			MessageHub.Lookup -= OnHostsLookedUp;
			MessageHub.Fetch -= OnHostsFetched;
			MessageHub.Flushed -= OnFlushed;

			viewModel.Dispose();

			if (trayIcon == null)
				return;

			// The icon is hidden before it is disposed.
			ShowTrayIcon(false);

			if (trayIcon.ContextMenu != null)
				trayIcon.ContextMenu.Dispose();

			trayIcon.Dispose();
			trayIcon = null;
		}

		private void OnStateChanged(object sender, EventArgs e)
		{
			// Minimizing goes to the tray only while ElevatedSetting is on; otherwise the window
			// stays minimized on the taskbar.
			if (WindowState == WindowState.Minimized && AppSettings2.Instance.ElevatedSetting.BoolValue)
				MinimizeToTray();
		}

		private void OnFlushed(object sender, EventArgs e)
		{
			// Flushed may be raised off the UI thread; the handler then re-posts itself to the
			// dispatcher and returns, so the body below always runs on the UI thread.
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(new Action(() => OnFlushed(sender, e)));
				return;
			}

			// Settings are reset first, and every Update method after it rebuilds its part of the
			// UI from the fresh values, so the order matters.
			AppSettings2.Instance.ResetToDefaults();

			UpdateRegionMenu();
			SessionEvents.dep();
			UpdateSidePanel();
			ApplySavedSortOrder();
			UpdateTrayIcon();
			UpdateEventLogWindow();
		}

		/// <summary>
		/// Writes and saves the setting before updating the window, so the menu check and the
		/// window follow the saved value.
		/// </summary>
		private void SetEventLogVisible(bool visible)
		{
			AppSettings2.Instance.AutoRepairSetting.BoolValue = visible;
			AppSettings2.Instance.Save();

			UpdateEventLogWindow();
		}

		/// <summary>
		/// Rebuilds the log window's state from AutoRepairSetting. When hidden it closes the
		/// window, and the Closed handler then clears the field; when shown it creates the window
		/// only if none exists, then brings it to the front.
		/// </summary>
		private void UpdateEventLogWindow()
		{
			bool visible = AppSettings2.Instance.AutoRepairSetting.BoolValue;

			StartupMenuItem.IsChecked = visible;

			if (!visible)
			{
				if (eventLogWindow != null)
					eventLogWindow.Close();
				return;
			}

			if (eventLogWindow == null)
			{
				eventLogWindow = new EventLogWindow { Owner = this };
				eventLogWindow.Closed += OnEventLogClosed;
			}

			eventLogWindow.BringToFront();
		}

		/// <summary>
		/// Also runs when the user closes the log window directly, so that choice is saved as
		/// hidden and the StartupMenuItem check cleared.
		/// </summary>
		private void OnEventLogClosed(object sender, EventArgs e)
		{
			eventLogWindow = null;

			AppSettings2.Instance.AutoRepairSetting.BoolValue = false;
			StartupMenuItem.IsChecked = false;
			AppSettings2.Instance.Save();
		}

		/// <summary>
		/// Replaces the DataGrid's own sorting for the four mapped columns: the order is saved,
		/// shown on the headers and handed to the view model, and e.Handled stops the built-in
		/// sort. Columns without a mapping keep the default DataGrid behavior.
		/// </summary>
		private void OnGridSorting(object sender, DataGridSortingEventArgs e)
		{
			ListSortDirection? direction = e.Column.SortDirection;
			// The flag is true when the column is unsorted or descending. Clicking ProtocolColumn
			// while it shows nothing or descending gives ProtocolAscending; clicking it while
			// ascending gives ProtocolDescending.
			BlockListSortOrder? order = GetSortOrder(e.Column, direction != ListSortDirection.Ascending);

			if (!order.HasValue)
				return;

			e.Handled = true;

			AppSettings2.Instance.LogLevel = order.Value;
			AppSettings2.Instance.Save();

			ShowSortDirection(order.Value);
			viewModel.SetSortMode(order.Value);

			// The selection is cleared because the rows are reordered.
			ClearSelection();
		}

		/// <summary>
		/// Maps a clicked column and direction flag to a sort order, or null for columns this
		/// window does not sort. BlockDateColumn maps the ascending case to
		/// BlockListSortOrder.Unsorted, which ShowSortDirection shows as an ascending arrow on that
		/// column.
		/// </summary>
		private BlockListSortOrder? GetSortOrder(DataGridColumn column, bool ascending)
		{
			if (ProtocolTemplateColumn == column)
				return ascending ? BlockListSortOrder.IPAscending : BlockListSortOrder.IPDescending;
			if (BlockDateColumn == column)
				return ascending ? BlockListSortOrder.Unsorted : BlockListSortOrder.BlockDateDescending;
			if (UnblockDateColumn == column)
				return ascending ? BlockListSortOrder.UnblockDateAscending : BlockListSortOrder.UnblockDateDescending;
			if (ProtocolColumn == column)
				return ascending ? BlockListSortOrder.ProtocolAscending : BlockListSortOrder.ProtocolDescending;

			return null;
		}

		/// <summary>
		/// Called when the grid loads and after a settings flush, so the header arrows and the view
		/// model's order always match the saved LogLevel.
		/// </summary>
		private void ApplySavedSortOrder()
		{
			BlockListSortOrder order = AppSettings2.Instance.LogLevel;

			ShowSortDirection(order);
			viewModel.SetSortMode(order);
		}

		private void ShowSortDirection(BlockListSortOrder order)
		{
			// Every column is cleared first so at most one header shows an arrow; an order outside
			// the listed cases leaves all headers blank.
			foreach (DataGridColumn column in blockedGrid.Columns)
				column.SortDirection = null;

			switch (order)
			{
				case BlockListSortOrder.IPAscending: ProtocolTemplateColumn.SortDirection = ListSortDirection.Ascending; break;
				case BlockListSortOrder.IPDescending: ProtocolTemplateColumn.SortDirection = ListSortDirection.Descending; break;
				case BlockListSortOrder.Unsorted: BlockDateColumn.SortDirection = ListSortDirection.Ascending; break;
				case BlockListSortOrder.BlockDateDescending: BlockDateColumn.SortDirection = ListSortDirection.Descending; break;
				case BlockListSortOrder.UnblockDateAscending: UnblockDateColumn.SortDirection = ListSortDirection.Ascending; break;
				case BlockListSortOrder.UnblockDateDescending: UnblockDateColumn.SortDirection = ListSortDirection.Descending; break;
				case BlockListSortOrder.ProtocolAscending: ProtocolColumn.SortDirection = ListSortDirection.Ascending; break;
				case BlockListSortOrder.ProtocolDescending: ProtocolColumn.SortDirection = ListSortDirection.Descending; break;
			}
		}

		/// <summary>
		/// SubmenuOpened also bubbles up from nested submenus; only the View menu's own opening
		/// updates these items. Each IsEnabled value is read from the view model every time, so it
		/// reflects the current service state.
		/// </summary>
		private void OnViewSubmenuOpened(object sender, RoutedEventArgs e)
		{
			if (e.OriginalSource != ViewMenuItem)
				return;

			ViewOption1MenuItem.IsEnabled = viewModel.CanInstall;
			ViewOption2MenuItem.IsEnabled = viewModel.CanStopService;
			ViewOption3MenuItem.IsEnabled = viewModel.CanRestartService;
			ViewOption4MenuItem.IsEnabled = viewModel.CanEnable;
		}

		/// <summary>
		/// Flips NotifySetting, saves it, then redraws from the saved value; UpdateSidePanel is the
		/// only place that sets the panel visibility.
		/// </summary>
		private void ToggleSidePanel()
		{
			bool visible = !AppSettings2.Instance.NotifySetting.BoolValue;

			AppSettings2.Instance.NotifySetting.BoolValue = visible;
			AppSettings2.Instance.Save();

			UpdateSidePanel();
		}

		private void UpdateSidePanel()
		{
			bool visible = AppSettings2.Instance.NotifySetting.BoolValue;

			ToggleSidePanelMenuItem.IsChecked = visible;
			SidePanelBorder.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// When CultureHelper refuses the region, nothing changes. On success the menu checks are
		/// refreshed and ShowAdministratorPrompt is called with false, GridColumn.Address and 0.
		/// </summary>
		private void SetRegion(string region)
		{
			if (!CultureHelper.TrySetRegion(region))
				return;

			UpdateRegionMenu();
			ShowAdministratorPrompt(false, GridColumn.Address, 0);
		}

		private void UpdateRegionMenu()
		{
			// Each filter item is checked by asking CultureHelper whether its region is active;
			// FilterAllMenuItem tests the empty region string that OnFilterAllClick sets.
			FilterAllMenuItem.IsChecked = CultureHelper.IsRegion("");
			FilterOption1MenuItem.IsChecked = CultureHelper.IsRegion(StringDecoder.dna(40510));
			FilterOption2MenuItem.IsChecked = CultureHelper.IsRegion(StringDecoder.dna(40495));
			FilterWhitelistMenuItem.IsChecked = CultureHelper.IsRegion(StringDecoder.dna(40507));
			FilterOption8MenuItem.IsChecked = CultureHelper.IsRegion(StringDecoder.dna(40503));
			FilterOption7MenuItem.IsChecked = CultureHelper.IsRegion(StringDecoder.dna(40394));
			FilterOption3MenuItem.IsChecked = CultureHelper.IsRegion(StringDecoder.dna(40488));
			FilterOption4MenuItem.IsChecked = CultureHelper.IsRegion(StringDecoder.dna(40393));
			FilterOption5MenuItem.IsChecked = CultureHelper.IsRegion(StringDecoder.dna(40396));
			FilterOption6MenuItem.IsChecked = CultureHelper.IsRegion(StringDecoder.dna(40509));
			FilterOption9MenuItem.IsChecked = CultureHelper.IsRegion(StringDecoder.dna(40482));
		}

		private void OnGridHyperlinkClick(object sender, RoutedEventArgs e)
		{
			var link = e.OriginalSource as Hyperlink;
			if (link == null)
				return;

			var address = link.DataContext as TimeoutWatcher;
			if (address == null)
				return;

			// A click with Ctrl or Shift held is swallowed without opening anything.
			if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) != 0)
			{
				e.Handled = true;
				return;
			}

			OpenIPAddress(address);
			e.Handled = true;
		}

		private void OnGridContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			// WPF reports negative cursor coordinates when the menu is opened from the keyboard;
			// the selection is read again then. A mouse-opened menu relies on the set already
			// captured by OnGridItemNotified.
			if (e.CursorLeft < 0d)
				contextAddresses = GetSelectedAddresses();

			// With no target rows the menu is suppressed.
			if (contextAddresses.Length == 0)
				e.Handled = true;
		}

		private void OnGridContextMenuOpened(object sender, RoutedEventArgs e)
		{
			if (contextAddresses.Length == 0)
				return;

			// Headers switch between singular and plural forms; with several rows the header shows
			// the count instead of an address.
			bool multiple = contextAddresses.Length > 1;

			ContextHeaderMenuItem.Header = multiple ? Strings.FormatString(Strings.ResourceText55, new object[] { contextAddresses.Length }) : contextAddresses[0].IPAddress;
			ContextUnblockMenuItem.Header = multiple ? Strings.Context_UnblockSelected : Strings.Context_Unblock;
			ContextUnblockWhitelistMenuItem.Header = multiple ? Strings.Context_UnblockAndWhitelistSelected : Strings.Context_UnblockAndWhitelist;
			ContextBlacklistMenuItem.Header = multiple ? Strings.ResourceText56 : Strings.Context_AddToBlacklist;
			ContextCopyMenuItem.Header = multiple ? Strings.Context_CopyIPAddresses : Strings.Context_CopyIPAddress;

			// The action items are shown only when the view model accepts every selected address;
			// otherwise only copy and the single-row items stay available.
			Visibility actionVisibility = viewModel.AllAddressesValid(contextAddresses) ? Visibility.Visible : Visibility.Collapsed;

			ContextUnblockMenuItem.Visibility = actionVisibility;
			ContextUnblockWhitelistMenuItem.Visibility = actionVisibility;
			ContextOption1MenuItem.Visibility = actionVisibility;
			ContextOption2MenuItem.Visibility = actionVisibility;
			ContextBlacklistMenuItem.Visibility = actionVisibility;
			ContextOption3MenuItem.Visibility = actionVisibility;

			// ContextOption4MenuItem and ContextOption5MenuItem work on one row only and are
			// hidden for multiple selection.
			Visibility singleVisibility = multiple ? Visibility.Collapsed : Visibility.Visible;

			ContextOption4MenuItem.Visibility = singleVisibility;
			ContextOption5MenuItem.Visibility = singleVisibility;
		}

		private TimeoutWatcher[] GetSelectedAddresses()
		{
			// SelectedItems lists rows in the order they were clicked; filtering Items through a
			// HashSet returns the selection in display order instead, without duplicates.
			HashSet<TimeoutWatcher> selection = new HashSet<TimeoutWatcher>(blockedGrid.SelectedItems.Cast<TimeoutWatcher>());
			return blockedGrid.Items.Cast<TimeoutWatcher>().Where(selection.Contains).ToArray();
		}

		private void CopyAddresses(TimeoutWatcher[] addresses)
		{
			if (addresses.Length == 0)
				return;

			try
			{
				// Addresses are joined one per line. Clipboard access can fail, and that failure
				// is shown as a warning instead of propagating.
				Clipboard.SetText(string.Join(Environment.NewLine, addresses.Select(address => address.IPAddress)));
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, Strings.FormatString(Strings.ResourceText48, new object[] { ex.Message }), Title, MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}

		private void OpenSelectedAddress()
		{
			// Opens only when exactly one row is targeted, matching the menu item being hidden for
			// multiple rows.
			if (1 == contextAddresses.Length)
				OpenIPAddress(contextAddresses[0]);
		}

		private void OpenIPAddress(TimeoutWatcher address)
		{
			// Does nothing for a null row or when address.dgc.Target.zx reports no addresses.
			if (address == null || !address.dgc.Target.zx.HasAddresses)
				return;

			OpenLink(AppResources.sv(address.IPAddress));
			// After the link opens, zx is recorded in RecentItemStore, and dgb is called on every
			// blocked row whose zx is the same as the clicked row's, not only on the clicked row.
			RecentItemStore.Add(address.dgc.Target.zx);

			foreach (TimeoutWatcher item in viewModel.BlockedAddresses)
			{
				if (item.dgc.Target.zx == address.dgc.Target.zx)
					item.dgb();
			}
		}

		private void ConfirmClearAll()
		{
			// Only an explicit Yes clears; No or closing the box leaves the list untouched.
			if (MessageBoxResult.Yes != MessageBox.Show(this, Strings.ResourceText47, Title, MessageBoxButton.YesNo, MessageBoxImage.Warning))
				return;

			viewModel.ClearAll();
		}

		private void EditFilter()
		{
			// The dialog starts with the current filter, and the new one is applied only on OK;
			// the selection is cleared because the visible rows may change.
			var page = new TextEntryPage(viewModel.SelectedFilter);

			if (!page.ShowDialog().GetValueOrDefault())
				return;

			viewModel.SetFilter(page.CurrentItem);

			ClearSelection();
		}

		private void ClearSelection()
		{
			blockedGrid.UnselectAll();
		}

		/// <summary>
		/// exitRequested must be set before Close so OnClosing does not turn the exit into
		/// hide-to-tray.
		/// </summary>
		private void Exit()
		{
			exitRequested = true;
			Close();
		}

		private void MinimizeToTray()
		{
			// The window is hidden only when the tray icon could be shown; otherwise it would
			// become unreachable, so it stays as it is.
			if (!ShowTrayIcon(true))
				return;

			hiddenToTray = true;
			Hide();
		}

		private void ToggleWindow()
		{
			// A visible, non-minimized window is minimized, which hands off to OnStateChanged and
			// the tray rule there. In any other state (hidden or minimized) it is brought back
			// like RestoreWindow.
			if (IsVisible && WindowState.Minimized != WindowState)
			{
				WindowState = WindowState.Minimized;
				return;
			}

			hiddenToTray = false;
			BringToFront();
			UpdateTrayIcon();
		}

		private void UpdateTrayIcon()
		{
			// The icon shows either because VerboseSetting asks for it permanently or because the
			// window is hidden to the tray.
			ShowTrayIcon(AppSettings2.Instance.VerboseSetting.BoolValue || hiddenToTray);
		}

		private void OnTrayShowClick(object sender, EventArgs e)
		{
			ToggleWindow();
		}

		private void OnTrayExitClick(object sender, EventArgs e)
		{
			Exit();
		}

		private void OnTrayIconMouseClick(object sender, WF.MouseEventArgs e)
		{
			ToggleWindow();
		}

		private void OnActivationRequested()
		{
			// Queued on the window's dispatcher so RestoreWindow runs on the UI thread whatever
			// thread raises the callback.
			Dispatcher.BeginInvoke(new Action(RestoreWindow));
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Restores the event log window saved as open, once the owner window is loaded and can
			// serve as Owner.
			UpdateEventLogWindow();
		}

		private void OnExitClick(object sender, RoutedEventArgs e)
		{
			Exit();
		}

		private void OnToggleSidePanelClick(object sender, RoutedEventArgs e)
		{
			ToggleSidePanel();
		}

		private void OnStartupClick(object sender, RoutedEventArgs e)
		{
			// The menu item's new checked state, already flipped by WPF when the click arrives, is
			// saved as the log window visibility.
			SetEventLogVisible(StartupMenuItem.IsChecked);
		}

		private void OnSidePanelMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Only a double click on the side panel opens the event log window.
			if (2 == e.ClickCount)
				SetEventLogVisible(true);
		}

		private static void OnShowWindowClick(object sender, RoutedEventArgs e)
		{
			// Static because it touches no window state: it passes 0 to SessionEvents.deq when dew
			// is true and 1 otherwise.
			SessionEvents.deq(SessionEvents.dew ? 0 : 1);
		}

		private void OnFilterAllClick(object sender, RoutedEventArgs e)
		{
			// Each filter item passes its own region to SetRegion; this one passes the empty
			// string.
			SetRegion("");
		}

		private void OnFilterOption1Click(object sender, RoutedEventArgs e)
		{
			SetRegion(StringDecoder.dna(40325));
		}

		private void OnFilterOption2Click(object sender, RoutedEventArgs e)
		{
			SetRegion(StringDecoder.dna(40344));
		}

		private void OnFilterWhitelistClick(object sender, RoutedEventArgs e)
		{
			SetRegion(StringDecoder.dna(40351));
		}

		private void OnFilterOption8Click(object sender, RoutedEventArgs e)
		{
			SetRegion(StringDecoder.dna(40338));
		}

		private void OnFilterOption7Click(object sender, RoutedEventArgs e)
		{
			SetRegion(StringDecoder.dna(40337));
		}

		private void OnFilterOption3Click(object sender, RoutedEventArgs e)
		{
			SetRegion(StringDecoder.dna(40340));
		}

		private void OnFilterOption4Click(object sender, RoutedEventArgs e)
		{
			SetRegion(StringDecoder.dna(40363));
		}

		private void OnFilterOption5Click(object sender, RoutedEventArgs e)
		{
			SetRegion(StringDecoder.dna(40366));
		}

		private void OnFilterOption6Click(object sender, RoutedEventArgs e)
		{
			SetRegion(StringDecoder.dna(40365));
		}

		private void OnFilterOption9Click(object sender, RoutedEventArgs e)
		{
			SetRegion(StringDecoder.dna(40359));
		}

		/// <summary>
		/// The two column items are revealed only if Ctrl is held while the Protocols menu opens;
		/// nested submenu openings are ignored as in the View menu.
		/// </summary>
		private void OnProtocolsSubmenuOpened(object sender, RoutedEventArgs e)
		{
			if (e.OriginalSource != ProtocolsMenuItem)
				return;

			Visibility visibility = (Keyboard.Modifiers & ModifierKeys.Control) != 0 ? Visibility.Visible : Visibility.Collapsed;

			ColumnsOption1MenuItem.Visibility = visibility;
			ColumnsMenuItem.Visibility = visibility;
		}

		/// <summary>
		/// The service commands below share RunAddressAction, so each needs the TryOpenHelp check
		/// for GridColumn.Address to pass before it is queued.
		/// </summary>
		private void OnPauseClick(object sender, RoutedEventArgs e)
		{
			RunAddressAction(MessageHub.SendPause);
		}

		private void OnRetryClick(object sender, RoutedEventArgs e)
		{
			RunAddressAction(MessageHub.SendRetry);
		}

		private void OnStopClick(object sender, RoutedEventArgs e)
		{
			RunAddressAction(MessageHub.SendStop);
		}

		private void OnEnableProtectionClick(object sender, RoutedEventArgs e)
		{
			viewModel.EnableProtection();
		}

		private void OnDisableProtectionClick(object sender, RoutedEventArgs e)
		{
			viewModel.DisableProtection();
		}

		/// <summary>
		/// A click on the status text toggles protection: it disables when the service can be
		/// stopped, otherwise enables when it can be installed, and does nothing if neither is
		/// allowed. Handled stops the click from reaching parent elements.
		/// </summary>
		private void OnStatusTextMouseUp(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;

			if (viewModel.CanStopService)
			{
				viewModel.DisableProtection();
				return;
			}

			if (viewModel.CanInstall)
				viewModel.EnableProtection();
		}

		private void OnPauseProtectionClick(object sender, RoutedEventArgs e)
		{
			viewModel.PauseProtection();
		}

		private void OnResumeProtectionClick(object sender, RoutedEventArgs e)
		{
			viewModel.ResumeProtection();
		}

		private void OnRefreshClick(object sender, RoutedEventArgs e)
		{
			viewModel.EnableProtection();
		}

		private void OnClearClick(object sender, RoutedEventArgs e)
		{
			viewModel.ResumeProtection();
		}

		/// <summary>
		/// Protocol buttons in the list bind to ProtocolItem; clicks from other buttons or other
		/// data are left to continue routing.
		/// </summary>
		private void OnProtocolButtonClick(object sender, RoutedEventArgs e)
		{
			var button = e.OriginalSource as Button;
			if (button == null)
				return;

			var protocol = button.DataContext as ProtocolItem;
			if (protocol == null)
				return;

			e.Handled = true;
			RunAction(() => EditProtocol(protocol.Type));
		}

		private void OnGridItemNotified(object item)
		{
			// Any non-row notification clears the targets, so a later mouse-opened context menu is
			// suppressed.
			contextAddresses = item is TimeoutWatcher ? GetSelectedAddresses() : Array.Empty<TimeoutWatcher>();
		}

		private void OnGridLoaded(object sender, RoutedEventArgs e)
		{
			ApplySavedSortOrder();
		}

		private void OnContextUnblockClick(object sender, RoutedEventArgs e)
		{
			// The lambda captures this local array, not the field, so if contextAddresses is
			// reassigned before the queued action runs it still gets the rows the menu showed.
			TimeoutWatcher[] addresses = contextAddresses;
			RunAddressAction(() => viewModel.BlockSelected(addresses));
		}

		private void OnContextUnblockWhitelistClick(object sender, RoutedEventArgs e)
		{
			TimeoutWatcher[] addresses = contextAddresses;
			RunAddressAction(() => viewModel.AllowSelected(addresses));
		}

		private void OnContextCategoryClick(object sender, RoutedEventArgs e)
		{
			// No row snapshot here; the view model applies the category filter on its own state.
			RunAddressAction(viewModel.ApplyCategoryFilter);
		}

		private void OnContextBlacklistClick(object sender, RoutedEventArgs e)
		{
			TimeoutWatcher[] addresses = contextAddresses;
			RunAddressAction(() => viewModel.RemoveSelected(addresses));
		}

		private void OnContextCopyClick(object sender, RoutedEventArgs e)
		{
			CopyAddresses(contextAddresses);
		}

		private void OnContextOpenClick(object sender, RoutedEventArgs e)
		{
			OpenSelectedAddress();
		}

		/// <summary>
		/// Each range button selects one ServiceStatus in the view model: Stopped, Running, Paused,
		/// Starting in button order.
		/// </summary>
		private void OnRange1Click(object sender, RoutedEventArgs e)
		{
			viewModel.SelectCategory(ServiceStatus.Stopped);
		}

		private void OnRange2Click(object sender, RoutedEventArgs e)
		{
			viewModel.SelectCategory(ServiceStatus.Running);
		}

		private void OnRange3Click(object sender, RoutedEventArgs e)
		{
			viewModel.SelectCategory(ServiceStatus.Paused);
		}

		private void OnRange4Click(object sender, RoutedEventArgs e)
		{
			viewModel.SelectCategory(ServiceStatus.Starting);
		}

		/// <summary>
		/// The confirmation box itself runs inside the gated, queued action, after the TryOpenHelp
		/// check.
		/// </summary>
		private void OnClearAllClick(object sender, RoutedEventArgs e)
		{
			RunAddressAction(ConfirmClearAll);
		}

		private void OnShowHostsClick(object sender, RoutedEventArgs e)
		{
			RunAction(() => ShowHosts(false));
		}

		private void OnShowHostsAlertClick(object sender, RoutedEventArgs e)
		{
			RunAction(() => ShowHosts(true));
		}

		private void OnEditFilterClick(object sender, RoutedEventArgs e)
		{
			EditFilter();
		}

		private void OnGeneralSettingsClick(object sender, RoutedEventArgs e)
		{
			// Routed through ExecuteAction so it shares the BlockDate path (AccountsWindow(false)
			// via RunAction) with OpenLink1.
			ExecuteAction(GridColumn.BlockDate, 0);
		}

		private void OnOpenLink2Click(object sender, RoutedEventArgs e)
		{
			// While the view model flags a custom-actions notice, this link opens the support
			// request window; otherwise it opens a fixed link.
			if (viewModel.HasCustomActionsNotice)
			{
				ExecuteAction(GridColumn.LastSeen, 0);
				return;
			}

			OpenLink(AppResources.e.tp);
		}

		private void OnImportClick(object sender, RoutedEventArgs e)
		{
			ExecuteAction(GridColumn.LastSeen, 0);
		}

		private void OnExportClick(object sender, RoutedEventArgs e)
		{
			// The export item goes through the Port path, which checks TryOpenHelp before queueing
			// EditStorage.
			ExecuteAction(GridColumn.Port, 0);
		}

		private void OnDetailsLinkClick(object sender, RoutedEventArgs e)
		{
			// Resets the filter and clears the selection, mirroring what EditFilter does after
			// setting one.
			viewModel.ClearFilter();
			ClearSelection();
		}

		private void OnToolsOption1Click(object sender, RoutedEventArgs e)
		{
			OpenLink(AppResources.sw);
		}

		private void OnToolsOption2Click(object sender, RoutedEventArgs e)
		{
			OpenLink(AppResources.sx);
		}

		private void OnHomePageClick(object sender, RoutedEventArgs e)
		{
			OpenLink(AppResources.a.UI);
		}

		private void OnHelpOption2Click(object sender, RoutedEventArgs e)
		{
			OpenLink(AppResources.LinkBuilder.td(StringDecoder.dna(40380)));
		}

		private void OnCheckForUpdatesClick(object sender, RoutedEventArgs e)
		{
			CheckForUpdates();
		}

		private void OnWebsiteLinkClick(object sender, RoutedEventArgs e)
		{
			viewModel.ConnectSession();
		}

		private void OnNavigateLinkRequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			// Handled stops the Hyperlink's own navigation, so the link is opened only through
			// OpenLink.
			OpenLink(e.Uri.AbsoluteUri);
			e.Handled = true;
		}

		private void OnHelpLinkClick(object sender, RoutedEventArgs e)
		{
			// The target is built by combining the system folder path with a file name.
			OpenLink(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), StringDecoder.dna(40369)));
		}

		private void OnClearMenuItemClick(object sender, RoutedEventArgs e)
		{
			// Only the summary visibility in the view model changes; nothing is saved.
			viewModel.SummaryVisibility = Visibility.Collapsed;
		}

		private void OnAboutClick(object sender, RoutedEventArgs e)
		{
			new gl(Title).ShowDialog();
		}

		/// <summary>
		/// The callback RunAction passes to BeginOperation; it shows the message as a warning owned
		/// by this window.
		/// </summary>
		private void ShowWarning(string message)
		{
			MessageBox.Show(this, message, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
		}

		/// <summary>
		/// Minimal ICommand for the F1 key binding. CanExecute always returns true, and the
		/// CanExecuteChanged accessors ignore subscribers because that state never changes.
		/// </summary>
		private sealed class DelegateCommand : ICommand
		{
			private readonly Action action;

			public DelegateCommand(Action action)
			{
				this.action = action;
			}

			public event EventHandler CanExecuteChanged
			{
				add { }
				remove { }
			}

			public bool CanExecute(object parameter)
			{
				return true;
			}

			public void Execute(object parameter)
			{
				action();
			}
		}
	}
}

/*
 * Drives a WPF dashboard that shows the state of a Windows service and a filtered, sorted list of
 * block entries received over MessageHub. A one-second DispatcherTimer polls the service and
 * resets the flags behind the Can* and Visibility properties. Hub events arrive off the UI thread
 * and are moved onto it through RunOnUiThread. A reload is tracked by the pendingKeys set: each
 * handler captures the set's identity first, so replies that belong to an earlier load are
 * dropped. Service commands and profile applies share isBusy as a one-operation-at-a-time guard.
 * Dispose stops the timer and detaches every hub handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using rdpguard;
using rdpguard.lib;
using rdpguard_ui;

namespace Configuration;

internal sealed class DashboardViewModel : ViewModelBase, IDisposable
{
	/// <summary>
	/// Display order of the protocol rows; the constructor turns each one into a ProtocolItem named
	/// from ProbeProtocolNames.
	/// </summary>
	private static readonly Protocol[] DisplayedProtocols = [Protocol.kr, Protocol.ku, Protocol.kv, Protocol.kx, Protocol.ky, Protocol.kw, Protocol.kz, Protocol.kt, Protocol.lb, Protocol.lc, Protocol.la, Protocol.ks, Protocol.ld];

	private readonly DispatcherTimer statusTimer;

	private SettingsProfile activeProfile;

	private AppSettings appSettings;

	private readonly List<BlockEntry> entries = [];

	private string headerText = cw.pt;

	private string statusText = Strings.ResourceText03;

	private string noticeText = string.Empty;

	private string detailsText = string.Empty;

	private string summaryText = string.Empty;

	private Visibility statusPanelVisibility = Visibility.Collapsed;

	private Visibility summaryVisibility = Visibility.Collapsed;

	/// <summary>
	/// Set only while ApplyProfile waits for a Resync reply. OnBroadcast, the handler itself and
	/// Dispose clear or detach it, and ResetState tests it for null.
	/// </summary>
	private EventHandler<ProfileEventArgs> resyncHandler;

	private ServiceWatcher serviceWatcher;

	private TimeoutWatcher<UpdateArgs> connectWatcher;

	private readonly ObservableCollection<ProtocolItem> protocols;

	private AddressFilter filter;

	private ServiceStatus selectedCategory;

	private BlockListSortOrder sortOrder;

	/// <summary>
	/// Reply keys still awaited after LoadState; null means no load is in progress and an empty set
	/// means the load has finished. Handlers compare a captured reference with this field, so
	/// replacing or nulling the set invalidates callbacks queued for an older load.
	/// </summary>
	private HashSet<byte> pendingKeys;

	private readonly BlockedAddressList blockedAddresses;

	private ServiceControllerStatus? serviceControllerStatus;

	private bool serviceExists;

	private bool serviceRunning;

	/// <summary>
	/// Null means unknown. ApplyServiceStatus sets it to null while the service runs without a hub
	/// connection and to false when the service is not running.
	/// </summary>
	private bool? protectionEnabled;

	/// <summary>
	/// 0 hides the custom-actions notice; OnCountChanged sets 1 or 2, and OnEmitted sets 3. The
	/// message and link text branch on 2 and 3.
	/// </summary>
	private int customActionsState;

	private bool serviceStopped;

	private bool serviceStartPending;

	private bool isBusy;

	private bool isLocked;

	public ObservableCollection<ProtocolItem> Protocols => protocols;

	public BlockedAddressList BlockedAddresses => blockedAddresses;

	/// <summary>
	/// Administrators get the header passed through a resource format; other users get the raw
	/// text.
	/// </summary>
	public string HeaderText
	{
		get
		{
			if (!Privileges.IsAdministrator)
			{
				return headerText;
			}
			return Strings.FormatString(Strings.ResourceText44, headerText);
		}
		set
		{
			this.dmp(ref headerText, value, StringDecoder.dna(31061));
		}
	}

	public string StatusText
	{
		get
		{
			return statusText;
		}
		set
		{
			this.dmp(ref statusText, value, StringDecoder.dna(29162));
		}
	}

	public bool IsProtectionEnabled
	{
		get
		{
			if (serviceRunning)
			{
				return protectionEnabled == true;
			}
			return false;
		}
	}

	/// <summary>
	/// When the service is not running, protection counts as known (and off), so only a running
	/// service with no state report yet gives an unknown status.
	/// </summary>
	public bool ProtectionStatusKnown
	{
		get
		{
			if (serviceRunning)
			{
				return protectionEnabled.HasValue;
			}
			return true;
		}
	}

	public string ProtectionStatusText
	{
		get
		{
			if (ProtectionStatusKnown)
			{
				if (!IsProtectionEnabled)
				{
					return Strings.Dashboard_Protection_Disabled;
				}
				return Strings.Dashboard_Protection_Enabled;
			}
			return Strings.ResourceText03;
		}
	}

	public string NoticeText
	{
		get
		{
			return noticeText;
		}
		set
		{
			this.dmp(ref noticeText, value, StringDecoder.dna(29166));
		}
	}

	public string DetailsText
	{
		get
		{
			return detailsText;
		}
		set
		{
			this.dmp(ref detailsText, value, StringDecoder.dna(29182));
		}
	}

	/// <summary>
	/// The stored value only takes effect while the service runs; otherwise the getter always
	/// returns Collapsed.
	/// </summary>
	public Visibility StatusPanelVisibility
	{
		get
		{
			if (serviceRunning)
			{
				return statusPanelVisibility;
			}
			return Visibility.Collapsed;
		}
		set
		{
			this.dmp(ref statusPanelVisibility, value, StringDecoder.dna(29058));
		}
	}

	public bool IsLocked
	{
		set
		{
			this.dmp(ref isLocked, value, StringDecoder.dna(29083));
		}
	}

	public Visibility ServiceDetailsVisibility
	{
		get
		{
			// Needs the service running, the hub running and both appSettings conditions to hold;
			// a null appSettings fails the null-conditional comparison and collapses the panel.
			if (serviceRunning && MessageHub.IsRunning && appSettings?.rv == 5 && !appSettings.ry)
			{
				return Visibility.Visible;
			}
			return Visibility.Collapsed;
		}
	}

	/// <summary>
	/// Returns false while connectWatcher is running, so ConnectSession cannot start a second
	/// attempt on top of one that is still in progress.
	/// </summary>
	public bool CanReconnect
	{
		get
		{
			if (ServiceDetailsVisibility == Visibility.Visible)
			{
				return connectWatcher?.IsRunning != true;
			}
			return false;
		}
	}

	public string ConnectionStatusText
	{
		get
		{
			return Strings.Localize((connectWatcher?.IsRunning == true) ? StringDecoder.dna(29108) : StringDecoder.dna(29087));
		}
	}

	/// <summary>
	/// A null appSettings is invalid and a true sl is valid; otherwise sk must be true, sd must
	/// have a value and sc must be at most 30. For example, sk true, sd set and sc 31 gives false.
	/// </summary>
	private bool IsSettingsValid
	{
		get
		{
			if (appSettings != null)
			{
				if (!appSettings.sl)
				{
					if (appSettings.sk && appSettings.sd.HasValue)
					{
						return appSettings.sc <= 30;
					}
					return false;
				}
				return true;
			}
			return false;
		}
	}

	public string ServiceStatusText
	{
		get
		{
			return Strings.Localize(IsSettingsValid ? StringDecoder.dna(29029) : StringDecoder.dna(29008));
		}
	}

	public string ServiceHelpLink
	{
		get
		{
			if (!IsSettingsValid)
			{
				return AppResources.LinkBuilder.td(StringDecoder.dna(28941));
			}
			return AppResources.LinkBuilder.tf;
		}
	}

	public string SummaryText
	{
		get
		{
			return summaryText;
		}
		set
		{
			this.dmp(ref summaryText, value, StringDecoder.dna(28934));
		}
	}

	public Visibility SummaryVisibility
	{
		get
		{
			if (serviceRunning)
			{
				return summaryVisibility;
			}
			return Visibility.Collapsed;
		}
		set
		{
			this.dmp(ref summaryVisibility, value, StringDecoder.dna(28954));
		}
	}

	public bool IsEnabled => serviceExists;

	public Visibility ServiceRunningVisibility
	{
		get
		{
			// serviceRunning and serviceControllerStatus come from two separate queries in
			// RefreshServiceStatus, so this shows only when those two results disagree in this
			// specific way.
			if (serviceRunning && serviceControllerStatus == ServiceControllerStatus.Stopped)
			{
				return Visibility.Visible;
			}
			return Visibility.Collapsed;
		}
	}

	public bool IsRunning => serviceRunning;

	public Visibility CustomActionsNoticeVisibility
	{
		get
		{
			if (!serviceRunning)
			{
				return Visibility.Collapsed;
			}
			if (customActionsState == 0)
			{
				return Visibility.Collapsed;
			}
			return Visibility.Visible;
		}
	}

	public bool HasCustomActionsNotice
	{
		get
		{
			return customActionsState == 2 || customActionsState == 3;
		}
	}

	public string CustomActionsNoticeMessage
	{
		get
		{
			string key;
			if (customActionsState == 2)
			{
				key = StringDecoder.dna(28876);
			}
			else if (customActionsState == 3)
			{
				key = StringDecoder.dna(28958);
			}
			else
			{
				key = StringDecoder.dna(28887);
			}
			return Strings.Localize(key);
		}
	}

	public string CustomActionsNoticeDetailsLinkText
	{
		get
		{
			return Strings.Localize((!HasCustomActionsNotice) ? StringDecoder.dna(28914) : StringDecoder.dna(28807));
		}
	}

	public bool IsInstalled => serviceStopped;

	public bool CanInstall
	{
		get
		{
			if (serviceStopped)
			{
				return !isBusy;
			}
			return false;
		}
	}

	public bool CanStopService
	{
		get
		{
			if (serviceRunning)
			{
				return !isBusy;
			}
			return false;
		}
	}

	public bool CanRestartService
	{
		get
		{
			if (serviceExists && !serviceStartPending)
			{
				return !isBusy;
			}
			return false;
		}
	}

	public bool CanEnable
	{
		get
		{
			if (!serviceExists)
			{
				return !isBusy;
			}
			return false;
		}
	}

	public Visibility ShowWhenRunning
	{
		get
		{
			if (!serviceRunning)
			{
				return Visibility.Collapsed;
			}
			return Visibility.Visible;
		}
	}

	public Visibility ShowWhenStopped
	{
		get
		{
			if (!serviceRunning)
			{
				return Visibility.Visible;
			}
			return Visibility.Collapsed;
		}
	}

	public string ServiceStateText
	{
		get
		{
			// A pending start takes precedence over the existence check.
			if (!serviceStartPending)
			{
				if (serviceExists)
				{
					return Strings.ResourceText13;
				}
				return Strings.ResourceText14;
			}
			return Strings.ResourceText21;
		}
	}

	public string HintText => Strings.ResourceText23;

	public AddressFilter SelectedFilter => filter;

	public string FilterSummaryText
	{
		get
		{
			if (null != filter)
			{
				return Strings.FormatString(Strings.ResourceText24, filter.dmo);
			}
			return string.Empty;
		}
	}

	public Visibility FilterVisibility
	{
		get
		{
			if (null != filter)
			{
				return Visibility.Visible;
			}
			return Visibility.Collapsed;
		}
	}

	/// <summary>
	/// ServiceStatus.Starting stands for "all entries" throughout this class: in MatchesFilters,
	/// FormatCountLabel, ClearAll and the query sent after a profile apply.
	/// </summary>
	public string AllowedCountLabel => FormatCountLabel(Strings.ResourceText25, ServiceStatus.Stopped);

	public string BlockedCountLabel => FormatCountLabel(Strings.ResourceText26, ServiceStatus.Running);

	public string PendingCountLabel => FormatCountLabel(Strings.ResourceText27, ServiceStatus.Paused);

	public string TotalCountLabel => FormatCountLabel(Strings.ResourceText28, ServiceStatus.Starting);

	public SettingsProfile ActiveProfile => activeProfile;

	/// <summary>
	/// RefreshServiceStatus runs once before the timer starts so the bound properties are filled at
	/// once. The poller starts last, after every hub handler is attached.
	/// </summary>
	public DashboardViewModel(BlockListSortOrder order)
	{
		sortOrder = order;
		protocols = new ObservableCollection<ProtocolItem>(DisplayedProtocols.Select((Protocol protocol) => new ProtocolItem(protocol, ProbeProtocolNames.Instance[protocol])));
		blockedAddresses = new BlockedAddressList();
		MessageHub.Connected += OnConnected;
		MessageHub.Ready += OnReady;
		MessageHub.Emitted += OnEmitted;
		MessageHub.Sync += OnSync;
		MessageHub.Broadcast += OnBroadcast;
		MessageHub.Login += OnLogin;
		MessageHub.Logout += OnLogout;
		MessageHub.Reset += OnReset;
		MessageHub.Tick += OnTick;
		MessageHub.Notice += OnNotice;
		MessageHub.Alert += OnAlert;
		MessageHub.Report += OnReport;
		MessageHub.Request += OnRequest;
		MessageHub.StateChanged += OnStateChanged;
		MessageHub.CountChanged += OnCountChanged;
		statusTimer = new DispatcherTimer
		{
			Interval = TimeSpan.FromSeconds(1.0)
		};
		statusTimer.Tick += OnTimerTick;
		RefreshServiceStatus();
		statusTimer.Start();
		MessageHub.StartPoller();
	}

	public void EnableProtection()
	{
		RunServiceAction(Strings.ResourceText15, ServiceHelper.StartServiceChecked);
	}

	public void DisableProtection()
	{
		RunServiceAction(Strings.ResourceText16, ServiceHelper.StopServiceChecked);
	}

	public void PauseProtection()
	{
		RunServiceAction(Strings.ResourceText17, ServiceHelper.RestartServiceChecked);
	}

	public void ResumeProtection()
	{
		RunServiceAction(Strings.ResourceText18, ServiceHelper.RepairServiceViaProcess);
	}

	/// <summary>
	/// Acts only when every item is actionable and the hub is running; a single item names its
	/// address in the notice, and several items report a count.
	/// </summary>
	public void BlockSelected(TimeoutWatcher[] items)
	{
		if (AllAddressesValid(items) && MessageHub.IsRunning)
		{
			MessageHub.SendEntries(items.Select((TimeoutWatcher e) => e.dgc).ToArray());
			NoticeText = ((1 == items.Length) ? Strings.FormatString(Strings.ResourceText29, items[0].IPAddress) : Strings.FormatString(Strings.ResourceText30, items.Length));
		}
	}

	public void ClearAll()
	{
		if (MessageHub.IsRunning)
		{
			MessageHub.SendQuery(ServiceStatus.Starting);
			NoticeText = Strings.ResourceText31;
		}
	}

	public void AllowSelected(TimeoutWatcher[] items)
	{
		if (!AllAddressesValid(items) || !MessageHub.IsRunning)
		{
			return;
		}
		// Sends the entries as a batch, then one payload per entry carrying that entry's
		// Target.zx.
		BlockEntry[] array = items.Select((TimeoutWatcher e) => e.dgc).ToArray();
		MessageHub.SendEntries(array);
		BlockEntry[] array2 = array;
		for (int i = 0; i < array2.Length; i++)
		{
			MessageHub.SendPayload(array2[i].Target.zx);
		}
		NoticeText = ((1 == items.Length) ? Strings.FormatString(Strings.ResourceText32, items[0].IPAddress) : Strings.FormatString(Strings.ResourceText33, items.Length));
	}

	public void ApplyCategoryFilter()
	{
		if (MessageHub.IsRunning)
		{
			MessageHub.SendQuery(selectedCategory);
			NoticeText = Strings.FormatString(Strings.ResourceText34, ProtocolNames2.Instance[selectedCategory]);
		}
	}

	public void RemoveSelected(TimeoutWatcher[] items)
	{
		if (!AllAddressesValid(items) || !MessageHub.IsRunning)
		{
			return;
		}
		BlockEntry[] array = items.Select((TimeoutWatcher e) => e.dgc).ToArray();
		MessageHub.SendEntries(array);
		BlockEntry[] array2 = array;
		for (int i = 0; i < array2.Length; i++)
		{
			MessageHub.SendFrame(array2[i].Target.zx);
		}
		NoticeText = ((1 == items.Length) ? Strings.FormatString(Strings.ResourceText35, items[0].IPAddress) : Strings.FormatString(Strings.ResourceText36, items.Length));
	}

	/// <summary>
	/// Null or empty input is rejected, so the actions above never send an empty batch.
	/// </summary>
	public bool AllAddressesValid(TimeoutWatcher[] items)
	{
		if (items != null && items.Length != 0)
		{
			return items.All(IsActionable);
		}
		return false;
	}

	/// <summary>
	/// When the active profile is in GeoIP Allow mode, entries in the Paused category cannot be
	/// acted on. CreateAddressItem passes the same condition as a flag on each row.
	/// </summary>
	private bool IsActionable(TimeoutWatcher item)
	{
		if (item == null)
		{
			return false;
		}
		ProtectionSettings settings = activeProfile?.Output;
		if (settings != null && GeoIPMode.Allow == settings.GeoIpMode && ServiceStatus.Paused == item.dgc.Target.zw)
		{
			return false;
		}
		return true;
	}

	public void SelectCategory(ServiceStatus category)
	{
		if (selectedCategory != category)
		{
			selectedCategory = category;
			RefreshBlockedAddresses();
		}
	}

	/// <summary>
	/// Raises three property notifications, then rebuilds the visible list. Passing null, as
	/// ClearFilter does, removes the address filter.
	/// </summary>
	public void SetFilter(AddressFilter value)
	{
		filter = value;
		dmq(StringDecoder.dna(28849));
		dmq(StringDecoder.dna(28853));
		dmq(StringDecoder.dna(28745));
		RefreshBlockedAddresses();
	}

	public void ClearFilter()
	{
		SetFilter(null);
	}

	public void SetSortMode(BlockListSortOrder order)
	{
		if (sortOrder != order)
		{
			sortOrder = order;
			RefreshBlockedAddresses();
		}
	}

	private void OnConnected(object sender, EventArgs e)
	{
		RunOnUiThread(LoadState);
	}

	private void OnReady(object sender, EventArgs e)
	{
		RunOnUiThread(ResetState);
	}

	/// <summary>
	/// pendingKeys is captured on the hub thread before dispatch so the UI-thread code can tell
	/// whether a new load started in between.
	/// </summary>
	private void OnEmitted(byte key, Payload payload)
	{
		HashSet<byte> pending = pendingKeys;
		RunOnUiThread(delegate
		{
			// Key 118 has a looser check: it also passes when no load is pending. It raises
			// custom-actions state 3 unless the payload carries EventCode27, which ResetState uses
			// for its own cancellation payload.
			if (key == 118)
			{
				if ((pendingKeys == null || pending == pendingKeys) && MessageHub.IsRunning && (payload == null || payload.di != EventCode.EventCode27))
				{
					SetCustomActionsState(3);
				}
				return;
			}
			if (pending != pendingKeys)
			{
				return;
			}
			// Key 32 resets protection to unknown. If the key is also one the current load awaits,
			// the load is abandoned below and the payload's error message replaces the progress
			// notice.
			if (key == 32)
			{
				SetProtectionEnabled(null);
			}
			if (pendingKeys == null || !pendingKeys.Contains(key))
			{
				return;
			}
			pendingKeys = null;
			NoticeText = ErrorText.GetMessage(payload);
		});
	}

	private void OnTimerTick(object sender, EventArgs e)
	{
		RefreshServiceStatus();
	}

	/// <summary>
	/// Returns early once Dispose has stopped the timer. The requests are sent from the thread pool
	/// and re-check the captured set there, so a load that a later LoadState or ResetState replaced
	/// sends nothing.
	/// </summary>
	private void LoadState()
	{
		if (!MessageHub.IsRunning || statusTimer == null || !statusTimer.IsEnabled)
		{
			return;
		}
		RaiseConnectionChanged();
		SetProtectionEnabled(null);
		SetCustomActionsState(0);
		// Each key is removed by exactly one handler: 48 by OnSync, 64 by OnLogin, 16 by
		// OnRequest, 32 by OnStateChanged and 208 by OnAlert.
		pendingKeys = new HashSet<byte> { 48, 64, 16, 32, 208 };
		NoticeText = Strings.ResourceText38;
		HashSet<byte> pending = pendingKeys;
		ThreadPool.QueueUserWorkItem(delegate
		{
			if (pending == pendingKeys && MessageHub.IsRunning && statusTimer != null && statusTimer.IsEnabled)
			{
				RequestFullRefresh();
			}
		});
	}

	/// <summary>
	/// HashSet.Remove returns false for a key already removed, so the completion notice is written
	/// once. With {48,64}, removing 48 leaves a count of 1 and writes nothing; removing 64 then
	/// brings the count to 0 and writes the notice.
	/// </summary>
	private void CompletePendingKey(HashSet<byte> pending, byte key)
	{
		if (pending != null && pending == pendingKeys && MessageHub.IsRunning)
		{
			if (pending.Remove(key) && pending.Count == 0)
			{
				NoticeText = Strings.ResourceText37;
			}
		}
	}

	private void RequestFullRefresh()
	{
		MessageHub.SendSubscribe();
		MessageHub.SendClose();
		MessageHub.SendHeartbeat();
		MessageHub.SendReset();
		MessageHub.SendCancel();
		MessageHub.SendRefresh();
		MessageHub.SendResume();
	}

	private void OnSync(object sender, ProfileEventArgs e)
	{
		HashSet<byte> pending = pendingKeys;
		RunOnUiThread(delegate
		{
			if (pending != pendingKeys || !MessageHub.IsRunning)
			{
				return;
			}
			activeProfile = e.Profile;
			// Each protocol row takes its Enabled flag from the matching property in the received
			// profile.
			foreach (ProtocolItem item in Protocols)
			{
				item.Enabled = e.Profile.FindProperty(item.Type).Enabled;
			}
			RefreshBlockedAddresses();
			CompletePendingKey(pending, 48);
		});
	}

	private void OnLogin(object sender, BlockEventArgs e)
	{
		HashSet<byte> pending = pendingKeys;
		RunOnUiThread(delegate
		{
			if (pending != pendingKeys || !MessageHub.IsRunning)
			{
				return;
			}
			SetEntries(e.Entries);
			CompletePendingKey(pending, 64);
		});
	}

	/// <summary>
	/// New entries always join the unfiltered master list; only those that pass the current filters
	/// are sorted and merged into the visible list, which must already be sorted by the same
	/// comparer.
	/// </summary>
	private void OnLogout(object sender, BlockEventArgs e)
	{
		RunOnUiThread(delegate
		{
			BlockEntry[] added = e.Entries ?? Array.Empty<BlockEntry>();
			if (added.Length == 0)
			{
				return;
			}
			entries.AddRange(added);
			BlockEntry[] visible = added.Where(MatchesFilters).ToArray();
			BlockEntryComparer comparer = new BlockEntryComparer(sortOrder);
			Array.Sort(visible, comparer);
			if (1 == visible.Length)
			{
				// Upper-bound binary search for the first row greater than the new entry, so the
				// entry lands after any equal rows. With [A,C,E] and new D: mid 1 (C is not
				// greater) gives low 2; mid 2 (E is greater) gives high 2; D is inserted at 2.
				int low = 0;
				int high = BlockedAddresses.Count;
				while (low < high)
				{
					int middle = low + (high - low) / 2;
					if (comparer.Compare(BlockedAddresses[middle].dgc, visible[0]) > 0)
					{
						high = middle;
					}
					else
					{
						low = middle + 1;
					}
				}
				BlockedAddresses.Insert(low, CreateAddressItem(visible[0]));
			}
			else if (visible.Length > 1)
			{
				// Several entries are merged in one pass and the list is replaced once through
				// dfy. A new entry goes first only when it is strictly smaller, so ties again
				// follow the existing rows.
				List<TimeoutWatcher> merged = new List<TimeoutWatcher>(BlockedAddresses.Count + visible.Length);
				int index = 0;
				foreach (TimeoutWatcher item in BlockedAddresses)
				{
					while (index < visible.Length && comparer.Compare(visible[index], item.dgc) < 0)
					{
						merged.Add(CreateAddressItem(visible[index++]));
					}
					merged.Add(item);
				}
				while (index < visible.Length)
				{
					merged.Add(CreateAddressItem(visible[index++]));
				}
				BlockedAddresses.dfy(merged);
			}
			RaiseCountsChanged();
		});
	}

	private void OnReset(object sender, BlockEventArgs e)
	{
		RunOnUiThread(delegate
		{
			HashSet<BlockEntry> removed = new HashSet<BlockEntry>(e.Entries ?? Array.Empty<BlockEntry>());
			if (removed.Count == 0)
			{
				return;
			}
			// Returns early when none of the reported entries were in the master list, leaving the
			// visible list and counts untouched.
			if (entries.RemoveAll(removed.Contains) == 0)
			{
				return;
			}
			List<int> indexes = new List<int>();
			for (int i = 0; i < BlockedAddresses.Count; i++)
			{
				if (removed.Contains(BlockedAddresses[i].dgc))
				{
					indexes.Add(i);
				}
			}
			// A single match is removed in place; several matches rebuild the list once instead of
			// removing rows one at a time.
			if (1 == indexes.Count)
			{
				BlockedAddresses.RemoveAt(indexes[0]);
			}
			else if (indexes.Count > 1)
			{
				BlockedAddresses.dfy(BlockedAddresses.Where((TimeoutWatcher item) => !removed.Contains(item.dgc)).ToArray());
			}
			RaiseCountsChanged();
		});
	}

	private void OnTick(object sender, EventArgs e)
	{
		MessageHub.SendClose();
	}

	/// <summary>
	/// Only the last item is shown, and only after a load has completed (a non-null, empty set), so
	/// progress notices during a load are not overwritten.
	/// </summary>
	private void OnNotice(object sender, ItemsEventArgs e)
	{
		NoticeDetail last = e.Items?.LastOrDefault();
		if (last == null)
		{
			return;
		}
		RunOnUiThread(delegate
		{
			if (pendingKeys != null && pendingKeys.Count == 0)
			{
				NoticeText = last.ToString().Replace(StringDecoder.dna(30921), StringDecoder.dna(30927)).Replace(StringDecoder.dna(30791), StringDecoder.dna(30927));
			}
		});
	}

	private void OnAlert(object sender, ItemsEventArgs e)
	{
		HashSet<byte> pending = pendingKeys;
		RunOnUiThread(delegate
		{
			if (pending != pendingKeys || !MessageHub.IsRunning)
			{
				return;
			}
			// OnNotice runs inline here because this code is already on the UI thread. It runs
			// before key 208 is removed, so while 208 is still awaited the alert text is not
			// shown.
			OnNotice(sender, e);
			CompletePendingKey(pending, 208);
		});
	}

	private void OnReport(object sender, VersionInfo e)
	{
		RunOnUiThread(delegate
		{
			// The version is formatted with three components.
			SummaryText = Strings.FormatString(Strings.ResourceText39, e.Version.ToString(3));
			SummaryVisibility = Visibility.Visible;
		});
	}

	private void OnRequest(object sender, RequestArgs e)
	{
		HashSet<byte> pending = pendingKeys;
		RunOnUiThread(delegate
		{
			if (pending != pendingKeys || !MessageHub.IsRunning)
			{
				return;
			}
			UpdateSettings(e.sn);
			CompletePendingKey(pending, 16);
		});
	}

	private void OnStateChanged(bool enabled)
	{
		HashSet<byte> pending = pendingKeys;
		RunOnUiThread(delegate
		{
			if (pending != pendingKeys || !MessageHub.IsRunning)
			{
				return;
			}
			SetProtectionEnabled(enabled);
			CompletePendingKey(pending, 32);
		});
	}

	private void OnCountChanged(int count)
	{
		HashSet<byte> pending = pendingKeys;
		RunOnUiThread(delegate
		{
			// Unlike the other reply handlers, this one also runs when no load is pending. Count 2
			// maps to state 1, count 3 maps to state 2, and any other count maps to 0.
			if ((pendingKeys != null && pending != pendingKeys) || !MessageHub.IsRunning)
			{
				return;
			}
			int state;
			switch (count)
			{
			case 2:
				state = 1;
				break;
			case 3:
				state = 2;
				break;
			default:
				state = 0;
				break;
			}
			SetCustomActionsState(state);
		});
	}

	private void SetCustomActionsState(int state)
	{
		// The two further notifications fire only when dmp returns true.
		if (this.dmp(ref customActionsState, state, StringDecoder.dna(28784)))
		{
			dmq(StringDecoder.dna(28732));
			dmq(StringDecoder.dna(28635));
		}
	}

	private void SetProtectionEnabled(bool? enabled)
	{
		// Notifies the three protection properties only on an actual change, which matters because
		// ApplyServiceStatus calls this on every timer tick.
		if (protectionEnabled != enabled)
		{
			protectionEnabled = enabled;
			dmq(StringDecoder.dna(28568));
			dmq(StringDecoder.dna(28670));
			dmq(StringDecoder.dna(28550));
		}
	}

	private void UpdateSettings(AppSettings settings)
	{
		Invoker.dna(7737276, MethodBase.GetMethodFromHandle(MethodBase.GetCurrentMethod().MethodHandle, GetType().TypeHandle), this, new object[] { settings });
	}

	/// <summary>
	/// The watcher is built once and reused. It attaches its own handler to MessageHub.Updated and
	/// reports through OnSessionConnected or OnSessionFailed.
	/// </summary>
	public void ConnectSession()
	{
		if (!CanReconnect)
		{
			return;
		}
		if (connectWatcher == null)
		{
			connectWatcher = new TimeoutWatcher<UpdateArgs>(Application.Current.Dispatcher, delegate(EventHandler<UpdateArgs> handler)
			{
				MessageHub.Updated += handler;
			}, delegate(EventHandler<UpdateArgs> handler)
			{
				MessageHub.Updated -= handler;
			}, OnSessionConnected, OnSessionFailed, null, MessageHub.Shutdown);
		}
		UpdateSettings(appSettings);
		connectWatcher.Start(MessageHub.SendPong, 45);
		RaiseConnectionChanged();
	}

	private void RaiseConnectionChanged()
	{
		dmq(StringDecoder.dna(28235));
		dmq(StringDecoder.dna(28227));
		dmq(StringDecoder.dna(28239));
	}

	/// <summary>
	/// A null array is treated as empty, so the list is cleared instead of left stale.
	/// </summary>
	private void SetEntries(BlockEntry[] items)
	{
		entries.Clear();
		entries.AddRange(items ?? Array.Empty<BlockEntry>());
		RefreshBlockedAddresses();
	}

	/// <summary>
	/// Full rebuild: the master list is filtered, sorted and pushed into BlockedAddresses in a
	/// single dfy call, then the count labels are refreshed.
	/// </summary>
	private void RefreshBlockedAddresses()
	{
		BlockEntry[] array = entries.Where(MatchesFilters).ToArray();
		Array.Sort(array, new BlockEntryComparer(sortOrder));
		BlockedAddresses.dfy(array.Select(CreateAddressItem));
		RaiseCountsChanged();
	}

	private bool MatchesFilters(BlockEntry entry)
	{
		// Category Starting matches every entry; the address filter is tested only when one is
		// set.
		if (ServiceStatus.Starting == selectedCategory || selectedCategory == entry.Target.zw)
		{
			return null == filter || MatchesAddressFilter(entry);
		}
		return false;
	}

	private TimeoutWatcher CreateAddressItem(BlockEntry entry)
	{
		GeoIPMode? geoIpMode = activeProfile?.Output.GeoIpMode;
		return new TimeoutWatcher(entry, geoIpMode == GeoIPMode.Allow && ServiceStatus.Paused == entry.Target.zw);
	}

	private void RaiseCountsChanged()
	{
		dmq(StringDecoder.dna(28194));
		dmq(StringDecoder.dna(26943));
		dmq(StringDecoder.dna(28198));
		dmq(StringDecoder.dna(26939));
	}

	private string FormatCountLabel(string label, ServiceStatus category)
	{
		// For the selected category with a filter active, the label shows both the visible row
		// count and the category total; otherwise a zero total leaves the label bare.
		int count = ((ServiceStatus.Starting != category) ? entries.Where((BlockEntry e) => category == e.Target.zw).Count() : entries.Count);
		if (null != filter && selectedCategory == category)
		{
			return string.Format(StringDecoder.dna(26854), label, BlockedAddresses.Count, count);
		}
		if (count <= 0)
		{
			return label;
		}
		return string.Format(StringDecoder.dna(26864), label, count);
	}

	private bool MatchesAddressFilter(BlockEntry entry)
	{
		// An entry passes if filter.Matches accepts its address or filter.Range contains it. This
		// is only called while filter is non-null.
		if (!filter.Matches(entry.Target.zx))
		{
			return filter.Range.Contains(entry.Target.zx);
		}
		return true;
	}

	/// <summary>
	/// Ignored while another operation runs. The ServiceWatcher callback clears busy and re-reads
	/// the service state before it reports, so onError and onComplete see fresh flags.
	/// </summary>
	public void BeginOperation(Action onComplete, Action<string> onError)
	{
		if (isBusy)
		{
			return;
		}
		isBusy = true;
		if (pendingKeys != null || !MessageHub.IsRunning)
		{
			NoticeText = Strings.Localize(StringDecoder.dna(26779));
		}
		RaiseCommandStateChanged();
		serviceWatcher = new ServiceWatcher(Application.Current.Dispatcher, delegate(string error)
		{
			serviceWatcher = null;
			isBusy = false;
			RefreshServiceStatus();
			RaiseCommandStateChanged();
			if (error != null)
			{
				NoticeText = (serviceStartPending ? Strings.ResourceText21 : Strings.FormatString(Strings.ResourceText19, error));
				onError(error);
				return;
			}
			// On success the notice tells whether a load is still waiting for replies or has
			// finished.
			if (pendingKeys != null)
			{
				NoticeText = ((pendingKeys.Count > 0) ? Strings.ResourceText38 : Strings.ResourceText37);
			}
			onComplete();
		});
		serviceWatcher.Initialize();
	}

	/// <summary>
	/// The action runs on the thread pool so a blocking service call does not freeze the UI. An
	/// exception is caught and shown as a formatted notice instead of propagating.
	/// </summary>
	private void RunServiceAction(string message, Func<int> action)
	{
		if (isBusy)
		{
			return;
		}
		isBusy = true;
		NoticeText = message;
		RaiseCommandStateChanged();
		ThreadPool.QueueUserWorkItem(delegate
		{
			string error = null;
			int code = 0;
			try
			{
				code = action();
			}
			catch (Exception ex)
			{
				error = ex.Message;
			}
			RunOnUiThread(delegate
			{
				isBusy = false;
				RefreshServiceStatus();
				if (error != null)
				{
					NoticeText = Strings.FormatString(Strings.ResourceText19, error);
				}
				else if (serviceRunning)
				{
					RequestFullRefresh();
				}
				else if (code == 1 && (serviceStartPending || serviceStopped))
				{
					NoticeText = (serviceStartPending ? Strings.ResourceText21 : Strings.ResourceText22);
				}
				RaiseCommandStateChanged();
			});
		});
	}

	private void RefreshServiceStatus()
	{
		this.dmp(ref serviceControllerStatus, ServiceHelper.TryGetServiceStatus(), StringDecoder.dna(26812));
		ApplyServiceStatus(ServiceHelper.QueryServiceState());
	}

	/// <summary>
	/// wasStartPending is read before the fields are overwritten, so leaving the start-pending
	/// state is detected: the notice reports a stopped service or a running service without a hub
	/// connection, but only when no operation owns the notice.
	/// </summary>
	private void ApplyServiceStatus(ServiceStatusInfo status)
	{
		bool wasStartPending = serviceStartPending;
		bool changed = status.Exists != serviceExists || status.IsRunning != serviceRunning || status.IsStopped != serviceStopped || status.IsStartPending != serviceStartPending;
		serviceExists = status.Exists;
		serviceRunning = status.IsRunning;
		serviceStopped = status.IsStopped;
		serviceStartPending = status.IsStartPending;
		StatusText = (status.Exists ? GetServiceStatusText(status.Status) : Strings.ResourceText12);
		if (wasStartPending && !isBusy)
		{
			if (status.IsStopped)
			{
				NoticeText = Strings.ResourceText22;
			}
			else if (status.IsRunning && !MessageHub.IsRunning)
			{
				NoticeText = Strings.Localize(StringDecoder.dna(26716));
			}
		}
		// With both the service and the hub running, a reset request goes out on every call, that
		// is once per timer tick. Otherwise protection becomes unknown (running) or false (not
		// running).
		if (serviceRunning && MessageHub.IsRunning)
		{
			MessageHub.SendReset();
		}
		else
		{
			SetProtectionEnabled(serviceRunning ? null : new bool?(false));
		}
		if (changed)
		{
			RaiseCommandStateChanged();
		}
	}

	private static string GetServiceStatusText(ServiceControllerStatus status)
	{
		// Any status not listed falls back to ResourceText03, the same text the status field
		// starts with.
		return status switch
		{
			ServiceControllerStatus.Stopped => Strings.ResourceText05, 
			ServiceControllerStatus.StartPending => Strings.ResourceText06, 
			ServiceControllerStatus.StopPending => Strings.ResourceText07, 
			ServiceControllerStatus.Running => Strings.ResourceText08, 
			ServiceControllerStatus.ContinuePending => Strings.ResourceText09, 
			ServiceControllerStatus.PausePending => Strings.ResourceText10, 
			ServiceControllerStatus.Paused => Strings.ResourceText11, 
			_ => Strings.ResourceText03, 
		};
	}

	/// <summary>
	/// After the property notifications, InvalidateRequerySuggested makes WPF commands re-evaluate
	/// CanExecute against the new flags.
	/// </summary>
	private void RaiseCommandStateChanged()
	{
		dmq(StringDecoder.dna(26741));
		dmq(StringDecoder.dna(26683));
		dmq(StringDecoder.dna(26571));
		dmq(StringDecoder.dna(26659));
		dmq(StringDecoder.dna(26629));
		dmq(StringDecoder.dna(26575));
		dmq(StringDecoder.dna(26671));
		dmq(StringDecoder.dna(26637));
		dmq(StringDecoder.dna(26633));
		dmq(StringDecoder.dna(26687));
		dmq(StringDecoder.dna(26679));
		dmq(StringDecoder.dna(26675));
		dmq(StringDecoder.dna(26663));
		dmq(StringDecoder.dna(26567));
		dmq(StringDecoder.dna(26587));
		dmq(StringDecoder.dna(26563));
		dmq(StringDecoder.dna(26625));
		RaiseConnectionChanged();
		CommandManager.InvalidateRequerySuggested();
	}

	/// <summary>
	/// Runs the action inline on the UI thread; from another thread it queues the action with
	/// BeginInvoke and returns without waiting.
	/// </summary>
	private static void RunOnUiThread(Action action)
	{
		Dispatcher dispatcher = Application.Current.Dispatcher;
		if (dispatcher.CheckAccess())
		{
			action();
		}
		else
		{
			dispatcher.BeginInvoke(action, Array.Empty<object>());
		}
	}

	/// <summary>
	/// Nulling pendingKeys first makes any queued callback that captured a non-null set fail its
	/// identity check, and stopping the timer makes LoadState return early. The last two detaches
	/// cover handlers that ApplyProfile may have left attached.
	/// </summary>
	public void Dispose()
	{
		pendingKeys = null;
		if (serviceWatcher != null)
		{
			serviceWatcher.Dispose();
		}
		if (connectWatcher != null)
		{
			connectWatcher.Dispose();
		}
		statusTimer.Stop();
		MessageHub.Connected -= OnConnected;
		MessageHub.Ready -= OnReady;
		MessageHub.Emitted -= OnEmitted;
		MessageHub.Sync -= OnSync;
		MessageHub.Broadcast -= OnBroadcast;
		MessageHub.Login -= OnLogin;
		MessageHub.Logout -= OnLogout;
		MessageHub.Reset -= OnReset;
		MessageHub.Tick -= OnTick;
		MessageHub.Notice -= OnNotice;
		MessageHub.Alert -= OnAlert;
		MessageHub.Report -= OnReport;
		MessageHub.Request -= OnRequest;
		MessageHub.StateChanged -= OnStateChanged;
		MessageHub.CountChanged -= OnCountChanged;
		MessageHub.Resync -= resyncHandler;
		MessageHub.Tick -= OnTickAfterProfile;
	}

	/// <summary>
	/// Abandons a profile apply that is waiting for Resync: detaches the handler, releases isBusy
	/// and shows the payload's error message.
	/// </summary>
	private void OnBroadcast(Payload payload)
	{
		RunOnUiThread(delegate
		{
			MessageHub.Resync -= resyncHandler;
			resyncHandler = null;
			isBusy = false;
			NoticeText = ErrorText.GetMessage(payload);
			RaiseCommandStateChanged();
		});
	}

	/// <summary>
	/// Sends the profile and waits for Resync. If enable is set, it then sends a tick and an
	/// all-category query, and the next Tick finishes through FinishProfileApply. Otherwise it
	/// finishes at once.
	/// </summary>
	public void ApplyProfile(SettingsProfile profile, bool enable)
	{
		if (isBusy)
		{
			return;
		}
		if (!MessageHub.IsRunning)
		{
			NoticeText = Strings.Localize(StringDecoder.dna(26597));
			return;
		}
		isBusy = true;
		NoticeText = Strings.Localize(StringDecoder.dna(25995));
		RaiseCommandStateChanged();
		// The handler detaches itself before doing any work, so a repeated Resync cannot apply the
		// profile twice.
		resyncHandler = delegate
		{
			MessageHub.Resync -= resyncHandler;
			resyncHandler = null;
			RunOnUiThread(delegate
			{
				activeProfile = profile;
				if (enable)
				{
					MessageHub.SendTick();
					MessageHub.Tick += OnTickAfterProfile;
					MessageHub.SendQuery(ServiceStatus.Starting);
				}
				else
				{
					FinishProfileApply();
				}
			});
		};
		MessageHub.Resync += resyncHandler;
		try
		{
			MessageHub.SendMessage(profile);
		}
		catch (Exception ex)
		{
			MessageHub.Resync -= resyncHandler;
			resyncHandler = null;
			isBusy = false;
			NoticeText = Strings.FormatString(Strings.ResourceText19, ex.Message);
			RaiseCommandStateChanged();
		}
	}

	/// <summary>
	/// Detaches itself so that only the first Tick after the profile apply finishes it.
	/// </summary>
	private void OnTickAfterProfile(object sender, EventArgs e)
	{
		MessageHub.Tick -= OnTickAfterProfile;
		RunOnUiThread(FinishProfileApply);
	}

	private void FinishProfileApply()
	{
		// isBusy must be cleared first, because PauseProtection goes through RunServiceAction,
		// which returns immediately while busy.
		isBusy = false;
		PauseProtection();
	}

	/// <summary>
	/// Dropping pendingKeys invalidates all reply handlers of the current load. A profile apply
	/// still waiting for Resync is cancelled by feeding OnBroadcast an EventCode27 payload.
	/// </summary>
	private void ResetState()
	{
		pendingKeys = null;
		SetProtectionEnabled(null);
		SetCustomActionsState(0);
		RaiseConnectionChanged();
		NoticeText = Strings.Localize(StringDecoder.dna(25833));
		if (resyncHandler != null)
		{
			OnBroadcast(new Payload(EventCode.EventCode27, Array.Empty<string>()));
		}
	}

	private void OnSessionConnected(UpdateArgs e)
	{
		UpdateSettings(e.sn);
		MessageHub.SendReset();
	}

	private void OnSessionFailed(string error)
	{
		UpdateSettings(appSettings);
		// The error is appended to the existing details text, not written over it. A failure to
		// send the heartbeat is logged and not rethrown.
		DetailsText = DetailsText + StringDecoder.dna(25289) + error;
		NoticeText = error;
		try
		{
			if (MessageHub.IsRunning)
			{
				MessageHub.SendHeartbeat();
			}
		}
		catch (Exception ex)
		{
			Logger.Log(StringDecoder.dna(25295), ex);
		}
	}
}

/*
 * Runs in one of two modes, chosen by pickEndpoint: picking an endpoint found by a network search,
 * or editing the IP ranges stored on the probe. In pick mode, loading the window starts a search
 * that sends a sync through MessageHub and waits up to 15 seconds for a Verified event. The shared
 * searchTimer doubles as the search-in-progress flag that UpdateControls reads. Results are stored
 * in endpoints, and RefreshList filters them into the list. Apply writes the chosen endpoint or
 * the parsed ranges back to the probe and closes with a true result.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Configuration
{
	internal sealed partial class AddressListDialog : BaseDialog
	{
		/// <summary>
		/// Starts empty so RefreshList works before any search has returned.
		/// </summary>
		private Endpoint[] endpoints = Array.Empty<Endpoint>();
		private readonly ProbeBase probe;
		private readonly bool pickEndpoint;
		/// <summary>
		/// Non-null only while a search runs; StopSearch resets it to null.
		/// </summary>
		private DispatcherTimer? searchTimer;

		public AddressListDialog(ProbeBase probe, bool pickEndpoint)
		{
			this.probe = probe;
			this.pickEndpoint = pickEndpoint;
			InitializeComponent();
			InitializeView();
			// Handlers are attached after InitializeView, so its initial IsChecked assignments do
			// not fire the radio handlers.
			WireEvents();
		}

		protected override string NavigationUrl => pickEndpoint == false ? AppResources.Labels2.DefaultUrl : AppResources.Labels2.AlternateUrl;
		protected override string Subtitle => pickEndpoint == false ? "DIRECTOR_WINDOW_HELLO1" : "DIRECTOR_WINDOW_HELLO2";

		private void InitializeView()
		{
			Title = pickEndpoint ? rdpguard_ui.Strings.Localize("intro_exchange_title") : rdpguard_ui.Strings.Localize("BUILTIN_PROXY_WINDOW_TITLE");
			HeaderBlock.Text = pickEndpoint ? Title : rdpguard_ui.Strings.Localize("no_exchange_title");
			DescriptionBlock.Text = rdpguard_ui.Strings.Localize(pickEndpoint ? "exchange_search" : "no_exchange_cause");
			MinWidth = pickEndpoint ? 550 : 560;
			Width = MinWidth;
			MinHeight = pickEndpoint ? 360 : 430;
			Height = pickEndpoint ? 400 : 480;
			ActiveCheckBox.Visibility = pickEndpoint ? Visibility.Visible : Visibility.Collapsed;

			PrimaryPanel.Visibility = Visibility.Collapsed;
			SecondaryPanel.Visibility = Visibility.Collapsed;
			(pickEndpoint ? PrimaryPanel : SecondaryPanel).Visibility = Visibility.Visible;
			DefaultModeRadio.IsChecked = probe.UseDefaults;
			CustomModeRadio.IsChecked = !probe.UseDefaults;

			if (!pickEndpoint)
			{
				IpRange[] ranges = probe.Options;
				// Falls back to the interface addresses when defaults are on or no ranges are
				// stored, so the box opens filled.
				if (probe.UseDefaults || ranges.Length == 0)
					ranges = NetworkAddresses.InterfaceUnicastAddresses;
				EntryTextBox.Text = string.Join(Environment.NewLine, ranges.Select(r => r.ToCidrString()));
			}

			UpdateControls();
		}

		private void WireEvents()
		{
			Loaded += (_, _) =>
			{
				if (pickEndpoint)
					StartSearch();
			};
			Closed += (_, _) => StopSearch();

			ActiveCheckBox.Unchecked += (_, _) => RefreshList();
			ActiveCheckBox.Checked += (_, _) => RefreshList();

			RetryLink.Click += (_, _) => StartSearch();
			CustomModeRadio.Checked += (_, _) => UpdateControls();
			DefaultModeRadio.Checked += (_, _) =>
			{
				// Choosing default mode replaces any typed ranges with the current interface
				// addresses, discarding the edits.
				EntryTextBox.Text = string.Join(Environment.NewLine, NetworkAddresses.InterfaceUnicastAddresses.Select(r => r.ToCidrString()));
				UpdateControls();
			};
			EntryList.SelectionChanged += (_, _) => UpdateControls();

			DetailsLink.Click += (_, _) => OpenLink(AppResources.DetailsUrl);

			ApplyButton.Click += (_, _) => Apply();
		}

		private void UpdateControls()
		{
			EntryTextBox.IsEnabled = CustomModeRadio.IsChecked.GetValueOrDefault();
			RetryLink.IsEnabled = searchTimer == null;
			ActiveCheckBox.IsEnabled = searchTimer == null;
			// In range mode Apply stays enabled; in pick mode it needs a finished search and a
			// selected item.
			ApplyButton.IsEnabled = !pickEndpoint || (searchTimer == null && EntryList.SelectedItem != null);
		}

		private void StartSearch()
		{
			if (searchTimer != null)   // search is in progress
				return;

			if (!MessageHub.IsRunning)
			{
				ShowStatus(rdpguard_ui.Strings.Localize("exchange_no_results"), true);
				return;
			}

			WaitingText.Visibility = Visibility.Collapsed;
			searchTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(15) };
			// The handler and the timer are attached before SendSync; if the send throws,
			// StopSearch detaches both and the error text is shown.
			MessageHub.Verified += OnVerified;
			searchTimer.Tick += OnTimeout;

			ShowStatus(rdpguard_ui.Strings.Localize("searching"), false);

			searchTimer.Start();
			UpdateControls();

			try
			{
				MessageHub.SendSync();
			}
			catch (Exception e)
			{
				StopSearch();
				ShowStatus(e.Message, true);
			}
		}

		private void ShowStatus(string text, bool showRetry)
		{
			StatusText.Text = text;
			StatusText.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
			BusyText.Visibility = showRetry ? Visibility.Visible : Visibility.Collapsed;
		}

		private void StopSearch()
		{
			MessageHub.Verified -= OnVerified;
			searchTimer?.Stop();
			searchTimer = null;

			UpdateControls();
		}

		private void OnVerified(object? sender, ScanRequest args)
		{
			RunOnUiThread(() =>
			{
				// Drops a reply that arrives after a timeout or after the window has closed, since
				// both paths have already cleared the timer.
				if (searchTimer == null)
					return;

				StopSearch();

				// A reply with Recursive false clears the list and shows WaitingText in place of
				// the filter checkbox.
				endpoints = args.Recursive ? args.Endpoints : Array.Empty<Endpoint>();
				WaitingText.Visibility = args.Recursive ? Visibility.Collapsed : Visibility.Visible;
				ActiveCheckBox.Visibility = args.Recursive ? Visibility.Visible : Visibility.Collapsed;

				RefreshList();

				if (args.Recursive == false)
					ShowStatus(rdpguard_ui.Strings.Localize("no_exchange_caption"), true);
			});
		}

		private void RefreshList()
		{
			ListBoxItem? itm = EntryList.SelectedItem as ListBoxItem;

			// Keeps the current selection across refreshes by matching Address, and falls back to
			// probe.Target when nothing is selected.
			var selected = itm?.Tag as Endpoint ?? probe.Target;
			string? selectedAddress = selected.Address;

			bool onlyValidHosts = ActiveCheckBox.IsChecked.GetValueOrDefault();
			EntryList.Items.Clear();
			for (int i = 0; i < endpoints.Length; i++)
			{
				Endpoint endpoint = endpoints[i];
				// Checked keeps only endpoints with valid hostnames; unchecked keeps those that
				// allow routing.
				if (onlyValidHosts ? !endpoint.IsValidHostname : !endpoint.AllowsRouting)
					continue;
				ListBoxItem item = new(){Content = endpoint.Host, Tag = endpoint, IsSelected = endpoint.Address == selectedAddress};
				EntryList.Items.Add(item);
			}
			if (EntryList.Items.Count == 0)
				ShowStatus(rdpguard_ui.Strings.Localize("NO_EXCHANGE_MATCHING_SERVERS"), true);
			else
				ShowStatus(string.Empty, false);

			UpdateControls();
		}

		private void Apply()
		{
			if (pickEndpoint)
			{
				if (EntryList.SelectedItem is not ListBoxItem itm || itm.Tag is not Endpoint endpoint)
					return;
				probe.Target = endpoint;
				CloseWithResult(true);
			}
			else
			{
				bool useDefaults = DefaultModeRadio.IsChecked.GetValueOrDefault();
				IpRange[] ranges = EntryTextBox.Text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(line => IpRange.Parse(line.Trim())).ToArray();
				// Custom mode rejects an empty list or any range without addresses and keeps the
				// dialog open; default mode skips this check.
				if (!useDefaults && (ranges.Length == 0 || ranges.Any(r => !r.HasAddresses)))
				{
					MessageBox.Show(this, rdpguard_ui.Strings.Localize("ERR_INVALID_EXTENSION_LIST"), Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
					EntryTextBox.Focus();
					return;
				}
				probe.UseDefaults = useDefaults;
				probe.Options = useDefaults ? NetworkAddresses.InterfaceUnicastAddresses : ranges;

				CloseWithResult(true);
			}
		}

		/// <summary>
		/// Fires once after 15 seconds with no reply, because StopSearch stops the timer and
		/// detaches the handler.
		/// </summary>
		private void OnTimeout(object? sender, EventArgs e)
		{
			StopSearch();
			ShowStatus(rdpguard_ui.Strings.Localize("exchange_timeout"), true);
		}
	}
}

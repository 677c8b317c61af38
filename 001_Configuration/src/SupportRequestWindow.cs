/*
 * Runs a support-request dialog that gathers diagnostic text, shows it, lets the user copy it and,
 * unless localOnly is set, sends it through MessageHub with a name, email and comment. In
 * local-only mode the report is built on a thread-pool thread when the window loads. Otherwise it
 * is fetched through lookupWatcher when the window loads or the hub connects. Sending goes through
 * submitWatcher while Detail events stream text into the output box. The busy overlay's visibility
 * and the diagnostics string decide which buttons are enabled, and Cleanup runs when the window
 * closes.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using rdpguard_ui;

namespace Configuration
{
	internal sealed partial class SupportRequestWindow : BaseDialog
	{
		/// <summary>
		/// Fixed at construction. When true, the window never subscribes to Connected or Ready,
		/// hides the details panel and send button, and builds its report locally.
		/// </summary>
		private readonly bool localOnly;
		private TimeoutWatcher<LookupResult> lookupWatcher;
		private TimeoutWatcher<StatusArgs> submitWatcher;
		/// <summary>
		/// Empty until a report arrives. While it is empty, Copy and Send stay disabled and
		/// RequestDiagnostics may still start a lookup; once it is non-empty, later lookups do
		/// nothing.
		/// </summary>
		private string diagnostics = string.Empty;

		protected override string Subtitle
		{
			get
			{
				return StringDecoder.dna(19519);
			}
		}

		public SupportRequestWindow(bool localOnly = false)
		{
			// Must run first, because ApplyMode and AttachEvents use the named controls.
			InitializeComponent();
			this.localOnly = localOnly;
			CreateWatchers();
			ApplyMode();
			AttachEvents();
		}

		private void CreateWatchers()
		{
			lookupWatcher = new TimeoutWatcher<LookupResult>(
				Dispatcher,
				handler => MessageHub.Summary += handler,
				handler => MessageHub.Summary -= handler,
				OnLookupResult,
				OnLookupFailed,
				null,
				null);
			submitWatcher = new TimeoutWatcher<StatusArgs>(
				Dispatcher,
				handler => MessageHub.Status += handler,
				handler => MessageHub.Status -= handler,
				OnSubmitResult,
				OnSubmitFailed,
				null,
				null);
		}

		private void ApplyMode()
		{
			if (localOnly)
			{
				HeaderText.Text = Strings.Localize(StringDecoder.dna(19431));
				DetailsPanel.Visibility = Visibility.Collapsed;
				SendButton.Visibility = Visibility.Collapsed;
				MessageText.Text = Strings.Localize(StringDecoder.dna(19366));
			}
			OutputBox.Text = Strings.ResourceText50;
			// The window starts busy, and the overlay stays up until a report, a failure text or
			// the hub-not-running text is shown.
			SetBusy(true, Strings.ResourceText50);
		}

		private void AttachEvents()
		{
			if (!localOnly)
			{
				MessageHub.Connected += OnConnected;
				MessageHub.Ready += OnReady;
			}
			Loaded += OnLoaded;
			Closed += OnClosed;
			NameBox.TextChanged += OnNameChanged;
			EmailBox.TextChanged += OnEmailChanged;
			CommentBox.TextChanged += OnCommentChanged;
			CopyButton.Click += OnCopyClick;
			SendButton.Click += OnSendClick;
			CloseButton.Click += OnCloseClick;
		}

		private void LoadLocalDiagnostics()
		{
			string text;
			try
			{
				// Only the built report passes through Logger.Sanitize; the log diagnostics are
				// appended after it. Any exception becomes a formatted error text instead of
				// escaping the thread-pool callback.
				text = Logger.Sanitize(DiagnosticReport.BuildReport(StringDecoder.dna(19207), null, TimeSpan.Zero)) + StringDecoder.dna(19139) + Logger.GetDiagnostics();
			}
			catch (Exception ex)
			{
				text = Strings.FormatString(Strings.ResourceText53, new object[] { ex.Message });
			}
			// WPF controls may be touched only on the UI thread. If the window is no longer
			// visible, the result is dropped.
			RunOnUiThread(() =>
			{
				if (!IsVisible)
					return;
				diagnostics = text;
				OutputBox.Text = text;
				SetBusy(false, null);
			});
		}

		private void RequestDiagnostics()
		{
			// OnLoaded and OnHubConnected can both call this. A call made while either watcher
			// runs, or after a report has arrived, does nothing.
			if (lookupWatcher.IsRunning || submitWatcher.IsRunning || !string.IsNullOrEmpty(diagnostics))
				return;

			// Without a running hub no lookup starts, and the overlay is cleared so the user can
			// read the error and close.
			if (!MessageHub.IsRunning)
			{
				OutputBox.Text = Strings.FormatString(Strings.ResourceText53, new object[] { Strings.ResourceText52 });
				SetBusy(false, null);
				return;
			}

			SetBusy(true, Strings.ResourceText50);
			lookupWatcher.Start(MessageHub.SendDone, 120);
		}

		private void OnConnected(object sender, EventArgs e)
		{
			// This handler may run off the UI thread, so the work is queued on the dispatcher.
			Dispatcher.BeginInvoke(new Action(OnHubConnected));
		}

		private void OnReady(object sender, EventArgs e)
		{
			RunOnUiThread(UpdateButtons);
		}

		private void CopyToClipboard()
		{
			if (string.IsNullOrEmpty(diagnostics))
				return;

			try
			{
				Clipboard.SetText(BuildOutput());
			}
			catch (Exception)
			{
				MessageBox.Show(this, Strings.Localize(StringDecoder.dna(19172)), Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		private string BuildOutput()
		{
			// In hub mode the diagnostics came from the hub, so the local log diagnostics are
			// appended after a separator.
			if (!localOnly)
				return diagnostics + StringDecoder.dna(19113) + Logger.GetDiagnostics();
			return diagnostics;
		}

		private void SendRequest()
		{
			if (!CanSend)
				return;

			// Subscribed only for this submission and removed in both OnSubmitResult and
			// OnSubmitFailed. OnDetail also ignores text once submitWatcher stops.
			MessageHub.Detail += OnDetail;
			Record record = new Record
			{
				dj = NameBox.Text,
				qd = EmailBox.Text,
				Comment = CommentBox.Text,
				ix = BuildOutput()
			};
			// Cleared so that text streamed in during the send replaces the report on screen.
			OutputBox.Clear();
			SetBusy(true, Strings.ResourceText51);
			submitWatcher.Start(() => MessageHub.SendRecord(record), 120);
		}

		private void OnDetail(object sender, DetailArgs e)
		{
			RunOnUiThread(() =>
			{
				if (!submitWatcher.IsRunning)
					return;
				OutputBox.AppendText(e.qf);
				OutputBox.ScrollToEnd();
			});
		}

		private void Cleanup()
		{
			lookupWatcher.Dispose();
			submitWatcher.Dispose();
			MessageHub.Connected -= OnConnected;
			MessageHub.Ready -= OnReady;
			MessageHub.Detail -= OnDetail;
		}

		private void SetBusy(bool busy, string text)
		{
			BusyOverlay.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
			BusyText.Text = text ?? string.Empty;
			DetailsPanel.IsEnabled = !busy;
			UpdateButtons();
		}

		private void UpdateButtons()
		{
			SendButton.IsEnabled = CanSend;
			CopyButton.IsEnabled = BusyOverlay.Visibility != Visibility.Visible && !string.IsNullOrEmpty(diagnostics);
		}

		private bool CanSend
		{
			get
			{
				return BusyOverlay.Visibility != Visibility.Visible
					&& !localOnly
					&& MessageHub.IsRunning
					&& !string.IsNullOrEmpty(diagnostics)
					&& !string.IsNullOrWhiteSpace(NameBox.Text)
					&& !string.IsNullOrWhiteSpace(EmailBox.Text)
					&& !string.IsNullOrWhiteSpace(CommentBox.Text);
			}
		}

		private void OnLookupResult(LookupResult result)
		{
			Record record = result.qe;
			// A null record or a null value leaves diagnostics empty. That keeps Copy and Send
			// disabled and lets a later connection retry the lookup.
			diagnostics = (record == null ? null : record.ix) ?? string.Empty;
			OutputBox.Text = diagnostics;
			SetBusy(false, null);
		}

		private void OnLookupFailed(string message)
		{
			OutputBox.Text = Strings.FormatString(Strings.ResourceText53, new object[] { message });
			SetBusy(false, null);
		}

		private void OnSubmitResult(StatusArgs status)
		{
			MessageHub.Detail -= OnDetail;
			SetBusy(false, null);
			// Only a true status closes the dialog with a true result; otherwise it stays open and
			// shows the streamed output.
			if (status.qg)
				CloseWithResult(true);
		}

		private void OnSubmitFailed(string message)
		{
			MessageHub.Detail -= OnDetail;
			OutputBox.Text = Strings.FormatString(Strings.ResourceText54, new object[] { message });
			SetBusy(false, null);
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			if (localOnly)
			{
				// The report is built off the UI thread, and LoadLocalDiagnostics hands the result
				// to RunOnUiThread.
				ThreadPool.QueueUserWorkItem(LoadLocalDiagnosticsCallback);
				return;
			}
			RequestDiagnostics();
		}

		private void LoadLocalDiagnosticsCallback(object state)
		{
			LoadLocalDiagnostics();
		}

		private void OnClosed(object sender, EventArgs e)
		{
			Cleanup();
		}

		private void OnNameChanged(object sender, TextChangedEventArgs e)
		{
			UpdateButtons();
		}

		private void OnEmailChanged(object sender, TextChangedEventArgs e)
		{
			UpdateButtons();
		}

		private void OnCommentChanged(object sender, TextChangedEventArgs e)
		{
			UpdateButtons();
		}

		private void OnCopyClick(object sender, RoutedEventArgs e)
		{
			CopyToClipboard();
		}

		private void OnSendClick(object sender, RoutedEventArgs e)
		{
			SendRequest();
		}

		private void OnCloseClick(object sender, RoutedEventArgs e)
		{
			CloseWithResult(false);
		}

		private void OnHubConnected()
		{
			// A connection that arrives before the window is visible starts nothing here; OnLoaded
			// makes the request once the window loads.
			if (IsVisible)
				RequestDiagnostics();
			UpdateButtons();
		}
	}
}

/*
 * A WPF dialog that waits on MessageHub events while a request is pending, then shows a result and
 * closes itself after a short countdown. A pending wait is marked by a non-null waitTimer;
 * CompleteWaiting, RunGuarded's failure path, the 60-second timeout and OnClosed clear it through
 * StopWaiting, which also detaches the Request, Pairing and Farewell handlers. A non-null
 * closeTimer marks the result state that ShowResult enters. UpdateControls derives enabled states
 * from both timers, so it is called after each change to them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using rdpguard_ui;
using Clipboard = System.Windows.Clipboard;

namespace Configuration
{
  /// <summary>
  ///   Interaction logic for MainWindow2.xaml
  /// </summary>
  internal sealed partial class MainWindow2 : BaseDialog
  {
    /// <summary>
    /// Null until settings are applied; key entry and the double-click code entry stay disabled
    /// while it is null, and OnConnected only restarts in that state.
    /// </summary>
    private AppSettings settings;
    private System.Windows.Threading.DispatcherTimer waitTimer;
    /// <summary>
    /// Identifies the current wait; CompleteWaiting drops callbacks that carry a different
    /// non-empty id, and StopWaiting resets it to Guid.Empty.
    /// </summary>
    private Guid sessionId;
    private System.Windows.Threading.DispatcherTimer closeTimer;
    private System.Windows.Threading.DispatcherTimer messageTimer;
    private int secondsLeft;
    private string cancelUrl;

    protected override string Subtitle => StringDecoder.Decode(23654);

    public MainWindow2()
    {
      InitializeComponent();

      InitializeLimits();
      HookEvents();
    }

    private void OnConnected(object a, EventArgs b)
    {
      // Hub events can be raised off the UI thread, so the state check and Start run through
      // RunOnUiThread.
      this.RunOnUiThread(() =>
      {
        if (this.IsLoaded &&
         this.settings == null && this.waitTimer != null)
          this.Start();
      });
    }

    private void AdjustHeight(bool a)
    {
      if (!(this.IsLoaded && this.WindowState == WindowState.Normal))
        return;
      // When forcing a resize, layout is refreshed first so FitToElement measures current content.
      if (a)
        this.rootGrid.UpdateLayout();
      this.FitToElement(this.rootGrid);

      // The floor is 270 when linked or showing a result, otherwise 305.
      var _ = (settings?.IsLinked == true || this.closeTimer != null) ? 270 : 305;
      // MinHeight can only grow here and never exceeds MaxHeight; for example, MinHeight 200 with
      // MaxHeight 1000 becomes 305, while MaxHeight 290 caps it at 290.
      this.MinHeight = Math.Min(this.MaxHeight, Math.Max(this.MinHeight, _));

      if (a)
        this.Height = this.MinHeight;
    }

    private void OnPairing(object a, PairingArgs b)
    {
      // Passing the session id lets CompleteWaiting ignore pairing replies from an earlier wait.
      this.CompleteWaiting(() => this.ApplySettings(b.Settings), b.SessionId);
    }

    private void ShowCodeEntry()
    {
      var _ = new CodeEntryWindow(this.settings);
      // ShowDialog returns a nullable bool; null is treated like cancel.
      if (_.ShowDialog() ?? false)
        this.ApplySettings(_.Session);
    }

    private void CopyAddress()
    {
      try
      {
        Clipboard.SetText(addressBox.Text);

        this.ShowMessage(Strings.Localize(StringDecoder.Decode(23588)));
      }
      catch (Exception)
      {
        this.ShowMessage(Strings.Localize(StringDecoder.Decode(23498)), true);
      }
      // ShowMessage has already stopped any earlier timer, so only this one clears the message
      // after three seconds.
      messageTimer = new DispatcherTimer
      {
        Interval = TimeSpan.FromSeconds(3)
      };
      messageTimer.Tick += this.OnMessageTimerTick;
      messageTimer.Start();
    }

    private void BeginWaiting(string a)
    {
      actionPanel.Visibility = Visibility.Collapsed;
      this.ShowMessage(Strings.Localize(a));

      // If no reply completes the wait within 60 seconds, OnWaitTimeout ends it with an error.
      waitTimer = new DispatcherTimer
      {
        Interval = TimeSpan.FromSeconds(60)
      };
      waitTimer.Tick += this.OnWaitTimeout;
      waitTimer.Start();
      this.UpdateControls();
    }

    private void RunGuarded(Action a)
    {
      try
      {
        a();
      }
      catch (Exception)
      {
        // Any exception ends the pending wait and reports the failure in the detail style.
        this.StopWaiting();

        this.ShowMessage(Strings.Localize(StringDecoder.Decode(23538)), true);

        this.UpdateControls();
      }
    }

    private void CompleteWaiting(Action a, Guid b = default)
    {
      // Captured before marshalling so the lambda can tell whether the same wait is still active
      // when it runs.
      var _ = this.waitTimer;

      this.RunOnUiThread(() =>
      {
        if (!this.IsLoaded)
          return;
        if (_ == null)
          return;
        // A wait that ended, or was replaced by a new one, in the meantime makes this callback
        // stale.
        if (_ != this.waitTimer)
          return;
        // Callers passing the default Guid skip the session check.
        if (b != Guid.Empty && b != this.sessionId)
          return;
        this.StopWaiting();
        this.ShowMessage(string.Empty);
        this.UpdateControls();
        // The action runs after the wait is cleared, so it sees the dialog in its idle state.
        a();
      });
    }

    private void StopWaiting()
    {
      this.waitTimer?.Stop();
      this.waitTimer = null;

      this.sessionId = Guid.Empty;
      MessageHub.Request -= this.OnRequest;
      MessageHub.Pairing -= this.OnPairing;
      MessageHub.Farewell -= this.OnFarewell;
    }

    private void HookEvents()
    {
      Loaded += this.OnLoaded;
      rootGrid.SizeChanged += this.OnRootSizeChanged;
      detailsGrid.SizeChanged += this.OnDetailsSizeChanged;
      Closed += this.OnClosed;
      MessageHub.Connected += this.OnConnected;
      keyInputBox.TextChanged += this.OnKeyTextChanged;
      refreshButton.Click += this.OnRefreshClick;
      defaultButton.Click += this.OnDefaultClick;
      copyButton.Click += this.OnCopyClick;
      logoImage.MouseLeftButtonDown += this.OnLogoMouseDown;
      helpLink.Click += this.OnHelpClick;
      bodyLink.Click += this.OnBodyLinkClick;
      settingsLink.Click += this.OnSettingsClick;
      supportLink.Click += this.OnSupportClick;
      cancelLink.Click += this.OnCancelClick;
      purchaseLink.Click += this.OnPurchaseClick;
    }

    private void UpdateControls()
    {
      // True only when neither a wait nor the result countdown is active.
      var _ = this.waitTimer == null && this.closeTimer == null;

      this.progressBar.Visibility = this.waitTimer != null ? Visibility.Visible : Visibility.Collapsed;
      this.keyInputBox.IsEnabled = _ && this.settings != null;
      this.copyButton.IsEnabled = _ && !string.IsNullOrEmpty(this.addressBox.Text);
      this.logoImage.IsEnabled = _;
      this.supportLink.IsEnabled = _;
      this.bodyLink.IsEnabled = _;
      this.settingsLink.IsEnabled = _;
      this.UpdateSubmitState();
    }

    private void ShowResult(string a)
    {
      resultGrid.Visibility = Visibility.Collapsed;
      noticeText.Visibility = Visibility.Collapsed;
      refreshButton.Visibility = Visibility.Collapsed;
      subtitleText.Visibility = Visibility.Collapsed;
      actionPanel.Visibility = Visibility.Collapsed;
      this.ShowMessage(string.Empty);

      statusText.Text = Strings.Localize(a);
      statusText.Visibility = Visibility.Visible;
      iconImage.Source = sourceIcon.Source;
      defaultButton.IsDefault = true;

      // Ticks take it to 2, then 1, then 0, which closes the window after about three seconds.
      secondsLeft = 3;
      closeTimer = new DispatcherTimer
      {
        Interval = TimeSpan.FromSeconds(1)
      };
      closeTimer.Tick += this.OnCountdownTick;
      this.UpdateCountdown();
      this.UpdateControls();
      closeTimer.Start();
      this.AdjustHeight(true);
    }

    private void UpdateCountdown()
    {
      countdownText.Text = Strings.FormatString(Strings.Localize(StringDecoder.Decode(23266)), new object[] { secondsLeft });
    }

    private void ShowMessage(string a, bool b = false)
    {
      messageTimer?.Stop();
      messageTimer = null;

      // Line breaks are collapsed into one separator and blank lines dropped, so "a\r\n\r\nb"
      // yields two parts joined once.
      a = string.Join(StringDecoder.Decode(23475), (a ?? string.Empty).Split(new[]
      {
        '\r',
        '\n'
      }, StringSplitOptions.RemoveEmptyEntries));

      // The flag routes the text to detailText as an error instead of messageText.
      messageText.Text = b ? string.Empty : a;
      detailText.Text = b ? a : string.Empty;
      messageText.Visibility = !(b || string.IsNullOrEmpty(a)) ? Visibility.Visible : Visibility.Collapsed;
      detailText.Visibility = b ? Visibility.Visible : Visibility.Collapsed;

      statusText.Visibility = Visibility.Collapsed;
      warningText.Visibility = Visibility.Collapsed;
      footerText.Visibility = Visibility.Collapsed;
      // The link panel appears only while no message text is shown.
      linkPanel.Visibility = string.IsNullOrEmpty(a) ? Visibility.Visible : Visibility.Collapsed;
    }

    private void OnDefaultClick(object a, RoutedEventArgs b)
    {
      // The result is true only when the dialog is in the result state.
      this.CloseWithResult(closeTimer != null);
    }

    private void OnCopyClick(object a, RoutedEventArgs b)
    {
      this.CopyAddress();
    }

    private void OnLogoMouseDown(object a, MouseButtonEventArgs b)
    {
      // Opens code entry on a double click, and only while idle with settings loaded.
      if (2 == b.ClickCount && this.settings != null && this.waitTimer == null && this.closeTimer == null)
        this.ShowCodeEntry();
    }

    private void OnHelpClick(object c, RoutedEventArgs a)
    {
      OpenLink(LinkBuilder.Page(StringDecoder.Decode(23052)));
    }

    private void OnBodyLinkClick(object c, RoutedEventArgs a)
    {
      this.SubmitKey();
    }

    private void OnSettingsClick(object c, RoutedEventArgs a)
    {
      OpenLink(LinkBuilder.Account(this.settings.AccountId));
    }

    private void OnSupportClick(object c, RoutedEventArgs a)
    {
      OpenLink(LinkBuilder.Support);
    }

    private void OnCancelClick(object c, RoutedEventArgs a)
    {
      OpenLink(this.cancelUrl);
    }

    private void OnPurchaseClick(object c, RoutedEventArgs a)
    {
      this.ShowCodeEntry();
    }

    private void OnLoaded(object a, RoutedEventArgs b)
    {
      this.Start();
    }

    private void OnRootSizeChanged(object a, SizeChangedEventArgs b) => this.AdjustHeight(false);

    private void OnDetailsSizeChanged(object a, SizeChangedEventArgs b) => this.AdjustHeight(false);

    private void OnClosed(object a, EventArgs b)
    {
      // Timers and hub subscriptions are released so no tick or event reaches the closed window;
      // Connected was attached in the constructor, hence removed here.
      this.StopWaiting();
      this.closeTimer?.Stop();
      this.messageTimer?.Stop();

      MessageHub.Connected -= this.OnConnected;
    }

    private void OnKeyTextChanged(object a, TextChangedEventArgs b)
    {
      this.UpdateSubmitState();
    }

    private void OnRefreshClick(object a, RoutedEventArgs b)
    {
      this.Refresh();
    }

    private void OnCountdownTick(object a, EventArgs b)
    {
      // Decrements before comparing, so the third tick closes rather than showing zero.
      if (--this.secondsLeft <= 0)
        this.CloseWithResult(true);
      else
        this.UpdateCountdown();
    }

    private void OnMessageTimerTick(object a, EventArgs b)
    {
      this.ShowMessage(string.Empty);
    }

    private void OnWaitTimeout(object a, EventArgs b)
    {
      this.StopWaiting();
      this.ShowMessage(Strings.Localize(StringDecoder.Decode(22931)), true);
      this.UpdateControls();
    }

    private void SendKey()
    {
      // Sends the trimmed key tagged with the current wait's session id.
      MessageHub.SendIdentity(this.sessionId, this.keyInputBox.Text.Trim());
    }

    private void InitializeLimits()
    {
      var _ = SystemParameters.WorkArea;
      // Caps the window at the work area height; AdjustHeight clamps MinHeight to this value.
      this.MaxHeight = _.Height;
      this.copyButton.IsEnabled = false;
      this.refreshButton.IsEnabled = false;
    }
  }
}

using System;

namespace Configuration
{
  internal sealed partial class MainWindow2
  {
    /// <summary>
    /// Asks the service for the licence/account state (pipe 16, reply 17). While the pipe is down
    /// the wait stays open and OnConnected starts again.
    /// </summary>
    private void Start()
    {
      this.StopWaiting();
      this.BeginWaiting(string.Empty);
      if (!MessageHub.IsRunning)
        return;
      this.RunGuarded(() =>
      {
        MessageHub.Request += this.OnRequest;
        MessageHub.SendHeartbeat();
      });
    }

    private void Refresh()
    {
      this.Start();
    }

    /// <summary>
    /// Sends the typed key for linking; the answer comes as a pairing (19) for this session id or
    /// as a farewell (23).
    /// </summary>
    private void SubmitKey()
    {
      string key = this.keyInputBox.Text.Trim();
      if (key.Length == 0)
        return;
      this.StopWaiting();
      this.BeginWaiting(string.Empty);
      this.RunGuarded(() =>
      {
        this.sessionId = Guid.NewGuid();
        MessageHub.Pairing += this.OnPairing;
        MessageHub.Farewell += this.OnFarewell;
        MessageHub.SendIdentity(this.sessionId, key);
      });
    }

    private void OnRequest(object a, RequestArgs b)
    {
      this.CompleteWaiting(() => this.ApplySettings(b.sn));
    }

    private void OnFarewell(object a, RequestArgs b)
    {
      this.CompleteWaiting(() => this.ApplySettings(b.sn));
    }

    /// <summary>
    /// Shows the state the service reported; it grants nothing by itself.
    /// </summary>
    private void ApplySettings(AppSettings a)
    {
      this.settings = a;
      this.addressBox.Text = a?.AccountId ?? string.Empty;
      this.UpdateControls();
      this.AdjustHeight(true);
    }

    private void UpdateSubmitState()
    {
      this.bodyLink.IsEnabled = this.waitTimer == null && this.closeTimer == null && this.settings != null && !string.IsNullOrWhiteSpace(this.keyInputBox.Text);
    }
  }
}

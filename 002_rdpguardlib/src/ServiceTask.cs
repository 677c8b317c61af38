/*
 * Runs a subclass's Do with retries: Run calls it, waits three seconds before each retry, and
 * stops on the first success or once Attempts passes MaxAttempts. Each failure goes through
 * OnError and is recorded in Failure with SanitizeError applied. Completed fires at the end either
 * way, and StartBackground runs the whole loop on a background thread.
 */
using System;
using System.Net;
using System.Threading;

public abstract class ServiceTask {
  public ErrorKind Failure;
  public EventHandler Completed;
  private static bool setssl;
  public int Attempts;
  protected abstract string Description { get; }

  protected abstract void Do();

  public bool IsStopped {
    // Run sets Value1 only after Do returns without throwing.
    get { return Toggle.Value1 == this.State; }
  }

  public Toggle State = Toggle.Unknown;

  public int MaxAttempts = 3;

  protected ServiceTask() {
    SetSsl();
  }

  private static void SetSsl() {
    if (setssl)
      return;
    try {
      // Each protocol is added to the process-wide setting in its own try, so a missing TLS 1.3
      // still leaves TLS 1.2 enabled.
      ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
    } catch {
      // Seems like this setting is not supported
    }

    try {
      ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls13;
    } catch {
      // Seems like this setting is not supported
    }

    setssl = true;
  }

  protected virtual void Finally() {
    // Handler exceptions are logged rather than rethrown.
    try {
      this.Completed?.Invoke(this, new EventArgs());
    } catch (Exception ex) {
      Logger.Exception($"Error occurred when finalizing {ex}");
    }
  }

  protected virtual string SanitizeError(string strmessage) {
    return strmessage;
  }

  protected virtual void OnError(Exception ex) {
    Logger.Exception( SanitizeError( $"{Description} failed: {ex}" ) );

    // show message box only in case of last attempt fail
    if (Attempts >= MaxAttempts)
      Diagnostics2.Instance.ShowDialog(ex, SanitizeError);
  }

  /// <summary>
  /// With MaxAttempts 3, Do can run four times: failures raise Attempts to 1 through 4, and the
  /// loop ends once it exceeds 3; OnError sees Attempts at 3 only on the fourth failure, so the
  /// dialog appears once.
  /// </summary>
  public void Run() {
    this.Attempts = 0;
    this.State    = Toggle.Unknown;

    while (true) {
      if (this.Attempts > 0)
        Thread.Sleep(3000);

      try {
        // Cleared on each attempt, so a final success leaves it null; after failures it holds the
        // sanitized report of the last one.
        Failure = null;

        Do();

        this.State = Toggle.Value1;
        break;
      } catch (Exception ex) {
        Failure = ErrorKind.GetReport(ex);

        OnError(ex);

        Failure = Failure.GetSanitized(x => SanitizeError(x));
      }

      this.Attempts++;
      if (this.Attempts > MaxAttempts)
        break;
    }

    Finally();
  }

  public static void StartBackground(ServiceTask task) {
    var thread = new Thread(task.Run);
    thread.IsBackground = true;
    thread.Start();
  }
}

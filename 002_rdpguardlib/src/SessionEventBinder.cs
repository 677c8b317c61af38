/*
 * Relays four kinds of detection events from the host's watcher_ext extension to the dispatcher,
 * each under its own category. The handlers are attached first and the watcher is started
 * afterwards.
 */
using System;

internal sealed class SessionEventBinder : ViewBase
{
    internal SessionEventBinder(ConnectionHost host) : base(host) {}

    /// <summary>
    /// Looks the extension up from the host on every access and casts it to watcher_ext.
    /// </summary>
    private watcher_ext Watcher { get { return (watcher_ext)MonitorBase.extension(typeof(watcher_ext), base.Host); } }

    protected override string DisplayName { get { return "syns_settings_web_ext"; } }

    protected override void BindEvents()
    {
        Watcher.failed_login_detected += new EventHandler<ComponentEventArgs>(OnFailedLogin);
        Watcher.bad_username_detected += new EventHandler<ComponentEventArgs>(OnBadUsername);
        Watcher.fully_allowed_login_detected += new EventHandler<ComponentEventArgs>(OnFullyAllowedLogin);
        Watcher.syn_attempt_detected += new EventHandler<ComponentEventArgs>(OnSynAttempt);
        // Because start comes after the subscriptions, events raised once the watcher is running
        // already have handlers.
        Watcher.start();
    }

    /// <summary>
    /// Each handler ignores the sender and dispatches the event arguments unchanged under the
    /// category that matches the event.
    /// </summary>
    private void OnFailedLogin(object sender, ComponentEventArgs e)
    {
        ((ComponentDispatcher)this).Dispatch(this.FailedLoginCategory, e);
    }

    private void OnBadUsername(object sender, ComponentEventArgs e)
    {
        ((ComponentDispatcher)this).Dispatch(this.BadUsernameCategory, e);
    }

    private void OnFullyAllowedLogin(object sender, ComponentEventArgs e)
    {
        ((ComponentDispatcher)this).Dispatch(this.AllowedLoginCategory, e);
    }

    private void OnSynAttempt(object sender, ComponentEventArgs e)
    {
        ((ComponentDispatcher)this).Dispatch(this.SynAttemptCategory, e);
    }
}

using System;

/// <summary>
/// Base of the waits on the service. Pause opens the connection to the service, waiting up to the
/// given time for it.
/// </summary>
internal abstract class Delay
{
	public bool Enabled;

	public abstract void RunAndWait();

	public static void Pause(int timeout)
	{
		EventHub.Open(timeout);
	}
}

/// <summary>
/// Requests the service's settings and hands them to Succeeded.
/// </summary>
internal class EventSubscriber : EventWaiter<SettingsEventArgs>
{
	public EventSubscriber()
	{
		ShouldPrepare = false;
	}

	protected override void Subscribe(EventHandler<SettingsEventArgs> handler)
	{
		EventHub.SettingsReceived += handler;
		EventHub.RequestSettings();
	}

	protected override void Unsubscribe(EventHandler<SettingsEventArgs> handler)
	{
		EventHub.SettingsReceived -= handler;
	}
}

/// <summary>
/// Requests the settings for a change: Succeeded edits and sends them back, and the wait ends when
/// the service confirms the save.
/// </summary>
internal sealed class ApplyRunner : EventSubscriber
{
	public ApplyRunner()
	{
		ShouldPrepare = true;
	}

	protected override void Prepare(EventHandler<SettingsEventArgs> handler)
	{
		EventHub.SettingsSaved += handler;
	}

	protected override void Release(EventHandler<SettingsEventArgs> handler)
	{
		EventHub.SettingsSaved -= handler;
	}
}

/// <summary>
/// Reply to a licence request.
/// </summary>
internal sealed class LicenseEventArgs : EventArgs
{
	public LicenseEventArgs(string text)
	{
		Text = text;
	}

	public readonly string Text;
}

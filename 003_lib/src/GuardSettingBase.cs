using System;

/// <summary>
/// One value of the GeoIP settings (GuardSettings, held in the service's settings as CurrentProfile),
/// read with get and changed with set. A change is sent back with the whole settings object, and the
/// service's GeoIP part is restarted as after a change of the exception list (ListCommand.RunWatched).
/// </summary>
internal abstract class GuardSettingBase : CommandBase5<GuardSettings>
{
	protected abstract string GetValue(GuardSettings settings);

	protected abstract void SetValue(GuardSettings settings, string value);

	public override bool RequiresArguments => true;

	public override bool AcceptsArguments(string[] arguments)
	{
		// As in EventCommand: only the set mode takes the value in arguments[3].
		return arguments.Length > 2 && Mode.Set == Registry2.Modes[arguments[2]];
	}

	public override string FormatItem(GuardSettings settings) => GetValue(settings);

	public override void ApplyTo(GuardSettings settings, string value) => SetValue(settings, value);

	protected override void Dispatch(Mode mode, string[] arguments)
	{
		if (mode == Mode.Get)
		{
			new EventSubscriber
			{
				Enabled = IsEnabled,
				Succeeded = (_, e) => Logger(FormatItem(e.Settings.CurrentProfile))
			}.RunAndWait();
			return;
		}
		if (mode == Mode.Set)
		{
			new ApplyRunner
			{
				Enabled = IsEnabled,
				Succeeded = (_, e) =>
				{
					e.Settings.ApplyAction(settings => ApplyTo(settings, arguments[3]));
					EventHub.SaveSettings(e.Settings);
				}
			}.RunAndWait();
			CompletionGate.WaitForEvent<EventArgs>(
				handler => { EventHub.GeoIpRestarted += handler; },
				handler => { EventHub.GeoIpRestarted -= handler; },
				EventHub.RestartGeoIp,
				30000,
				null);
			return;
		}
		throw new Exception(ResourceStrings.Lookup(15850));
	}
}

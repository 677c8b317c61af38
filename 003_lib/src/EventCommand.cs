/*
 * Settings-backed command. Get mode waits for an EventSubscriber to deliver settings and logs the
 * formatted item. Set mode applies arguments[3] to the delivered settings, saves them through
 * EventHub, and then calls OnAfterRun.
 */
using System;
using System.Linq;

internal abstract class EventCommand : CommandBase5<AppSettings2>
{
	public override bool RequiresArguments
	{
		get
		{
			return true;
		}
	}

	public override bool AcceptsArguments(string[] arguments)
	{
		// The length check keeps arguments[2] in range. Only Set mode counts as taking arguments.
		return arguments.Length > 2 && Mode.Set == Registry2.Modes[arguments[2]];
	}

	public virtual string FormatValue(AppSettings2 settings)
	{
		return this.FormatItem(settings);
	}

	protected override void Dispatch(Mode mode, string[] arguments)
	{
		if (mode == Mode.Get)
		{
			new EventSubscriber
			{
				Enabled = this.IsEnabled,
				Succeeded = delegate(object sender, SettingsEventArgs e)
				{
					this.Logger(this.FormatItem(e.Settings));
				}
			}.RunAndWait();
			return;
		}
		if (Mode.Set == mode)
		{
			new ApplyRunner
			{
				Enabled = this.IsEnabled,
				Succeeded = delegate(object sender, SettingsEventArgs e)
				{
					// Set mode reads arguments[3], so it needs four arguments.
					this.ApplyTo(e.Settings, arguments[3]);
					EventHub.SaveSettings(e.Settings);
				}
			}.RunAndWait();
			this.OnAfterRun();
			return;
		}
		// Any mode other than Get or Set throws.
		throw new Exception(ResourceStrings.Lookup(15850));
	}

	protected virtual void OnAfterRun()
	{
	}
}

/*
 * Config-backed command. Get prints the formatted AppConfig.Instance. Set applies arguments[3],
 * saves the file and pauses. It then triggers EventHub.ApplyConfig and waits up to 30000 for
 * ConfigApplied before calling OnAfterRun.
 */
using System;
using System.Linq;

internal abstract class ServiceCommand : CommandBase5<AppConfig>
{
	protected override void Dispatch(Mode mode, string[] arguments)
	{
		bool flag = mode == Mode.Get;
		if (flag)
		{
			Console.WriteLine(this.FormatItem(AppConfig.Instance));
		}
		else
		{
			bool flag2 = Mode.Set == mode;
			if (flag2)
			{
				this.ApplyTo(AppConfig.Instance, arguments[3]);
				AppConfig.Instance.SaveFile();
				Delay.Pause(10000);
				// The wait throws on timeout or on an EventHub error or disconnect, so OnAfterRun
				// runs only after the config is applied.
				CompletionGate.WaitForEvent<EventArgs>(delegate(EventHandler<EventArgs> handler)
				{
					EventHub.ConfigApplied += handler;
				}, delegate(EventHandler<EventArgs> handler)
				{
					EventHub.ConfigApplied -= handler;
				}, EventHub.ApplyConfig, 30000, null);
				this.OnAfterRun();
			}
			else
			{
				// Any mode other than Get or Set throws.
				throw new Exception(ResourceStrings.Lookup(15927));
			}
		}
	}

	public virtual void OnAfterRun()
	{
	}
}

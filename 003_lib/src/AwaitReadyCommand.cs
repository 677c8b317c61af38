using System;
using System.Linq;

internal sealed class AwaitReadyCommand : EventCommand
{
	private bool configChanged;

	protected override CommandGroup2 Factory => new RootMenu();

	public override string Name => ResourceStrings.Lookup(24386);

	protected override string Description => ResourceStrings.Lookup(24504);

	protected override HelpOption[] Options => new HelpOption[1]
	{
		new HelpOption(ResourceStrings.Lookup(8255), ResourceStrings.Lookup(8216))
	};

	public override void PrintHelp()
	{
		base.PrintHelp();
		ConsoleWriter.WriteWarning(ResourceStrings.Lookup(8286));
	}

	public override string FormatItem(AppSettings2 settings)
	{
		if (!settings.ThemeConfig.Enabled)
		{
			return UShortCodec.Join(settings.ThemeConfig.Units);
		}
		return ResourceStrings.Lookup(8353);
	}

	public override void ApplyTo(AppSettings2 settings, string value)
	{
		CodeUnitSet newConfig = new CodeUnitSet
		{
			Enabled = (ResourceStrings.Lookup(8345) == value),
			Units = UShortCodec.Parse(value, null)
		};
		// An empty code list cannot stand as a list of its own, so it is stored as enabled, and
		// FormatItem then shows the fixed text.
		if (!newConfig.Units.Any())
		{
			newConfig.Enabled = true;
		}
		// Only a real difference triggers the restart in OnAfterRun.
		configChanged = newConfig != settings.ThemeConfig;
		settings.ThemeConfig = newConfig;
	}

	protected override void OnAfterRun()
	{
		// Unchanged settings leave the running service alone.
		if (!configChanged)
		{
			return;
		}
		// Waits for confirmation first, then two waits run in order, each capped at 30000 ms.
		WaitUntilReady();
		CompletionGate.WaitForEvent<EventArgs>(delegate(EventHandler<EventArgs> handler)
		{
			EventHub.h += handler;
		}, delegate(EventHandler<EventArgs> handler)
		{
			EventHub.h -= handler;
		}, delegate
		{
			EventHub.ao();
		}, 30000, null);
		CompletionGate.WaitForEvent<EventArgs>(delegate(EventHandler<EventArgs> handler)
		{
			EventHub.g += handler;
		}, delegate(EventHandler<EventArgs> handler)
		{
			EventHub.g -= handler;
		}, delegate
		{
			EventHub.an();
		}, 30000, null);
	}

	private void WaitUntilReady()
	{
		using (CompletionGate timer = new CompletionGate(null))
		{
			EventHandler onCompleted = delegate
			{
				timer.RunGuarded(delegate
				{
				}, true);
			};
			// The handler must be attached before calling ac, or a quick completion would be
			// missed.
			EventHub.asv += onCompleted;
			try
			{
				EventHub.ac(Target.d);
				timer.Wait(30000);
			}
			finally
			{
				// This detaches even when the wait times out or throws.
				EventHub.asv -= onCompleted;
			}
		}
	}
}

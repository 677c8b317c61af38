using System;

/// <summary>
/// Opens the connection to the service before a licence command runs.
/// </summary>
internal static class Bootstrapper
{
	public static void Initialize()
	{
		Delay.Pause(10000);
	}
}

internal sealed class LicenseResult
{
	public bool Success;

	public KeyState ErrorState;
}

internal sealed class LicenseResultEventArgs : EventArgs
{
	public LicenseResult Result;
}

/// <summary>
/// Licence check and activation. The check asks the running service whether a licence is in
/// force; activation asks the licence server.
/// </summary>
internal static class Hub
{
	public static event EventHandler<LicenseResultEventArgs> LicenseChecked;

	public static event EventHandler<LicenseResultEventArgs> LicenseActivated;

	public static void CheckLicense()
	{
		LicenseEventArgs reply = CompletionGate.WaitForEvent<LicenseEventArgs>(
			handler => EventHub.LicenseReceived += handler,
			handler => EventHub.LicenseReceived -= handler,
			EventHub.RequestLicense,
			30000,
			null);
		// The service reports the licence state as the configuration app reads it: {"sl": valid}.
		bool success = (bool?)Newtonsoft.Json.Linq.JObject.Parse(reply.Text)["sl"] == true;
		LicenseChecked?.Invoke(null, new LicenseResultEventArgs { Result = new LicenseResult { Success = success, ErrorState = success ? KeyState.VALID : KeyState.INVALID_KEY } });
	}

	public static void ActivateLicense(string key)
	{
		KeyState state = LicenseServer.Activate(key);
		LicenseActivated?.Invoke(null, new LicenseResultEventArgs { Result = new LicenseResult { Success = state == KeyState.VALID, ErrorState = state } });
	}
}

internal static class Messages
{
	public const string CommandSucceeded = "The command succeeded.";

	public const string PleaseWait = "Please wait...";

	public static string Describe(KeyState state)
	{
		return "The licence was not accepted: " + state;
	}
}

/// <summary>
/// A licence command: Title is its word, Subtitle names its arguments, Run gets the whole argument
/// array.
/// </summary>
internal abstract class LicenseTaskBase : CommandWithHelp
{
	public abstract ushort Priority { get; }

	public abstract string Title { get; }

	protected virtual string Subtitle => null;

	protected virtual HelpOption[] ConfigEntries => Array.Empty<HelpOption>();

	public override string Name => Title;

	public override ushort ArgumentCount => 3;

	protected override CommandGroup2 Group => new MainCommandGroup();

	protected override HelpOption[] Options
	{
		get
		{
			var entries = ConfigEntries;
			var options = new HelpOption[entries.Length + 1];
			options[0] = new HelpOption(Subtitle ?? string.Empty, string.Empty);
			Array.Copy(entries, 0, options, 1, entries.Length);
			return options;
		}
	}

	public abstract void Run(string[] args);

	public override void Execute(string[] args)
	{
		Run(args);
	}
}

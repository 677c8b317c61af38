using System;
using System.Globalization;
using System.Linq;

internal sealed class ListCommand : CommandGroup2 {


	public override string Name => "action";


	public override Command[] Commands => new Command[]
	{
		new ReportCommand(),
		new TimedEntryCommand(),
		new RewriteCommand(),
		new ArgumentCheckedCommand(),
		new SummaryCommand(),
		new ProjectCommand()
	};


	public static HelpOption DefaultOption => new HelpOption("--include-technical-options", ResourceStrings.Lookup(19352))
	{
		Required = false,
		Note     = ResourceStrings.Lookup(19502)
	};


	public static (string, bool, DateTime?) ParseOptions(string[] args, int skip, DateTime now)
	{
		const string datePrefix = "@";
		var hasDate = false;
		DateTime? date = default;
		string constraint = default;

		foreach (var arg in args.Skip(skip))
		{
			// Empty arguments are skipped so they never count as a note.
			if (arg == "")
				continue;

			if (arg.Equals("--before", StringComparison.OrdinalIgnoreCase))
				throw new FormatException("Expected a constraint before --before");

			if (!arg.StartsWith(datePrefix, StringComparison.OrdinalIgnoreCase))
			{
				// Any argument without the "@" prefix is the note; a second one is rejected.
				if (constraint != null)
					throw new FormatException("Multiple constraints are too complicated, allowed only one.");

				constraint = arg;
				continue;
			}

			// Only one "@" argument is allowed, including "@never".
			if (hasDate)
				throw new FormatException("Multiple dates not allowed");
			hasDate = true;

			var text = arg.Substring(datePrefix.Length);
			if (text.Equals("never", StringComparison.OrdinalIgnoreCase))
			{
				date = null;
				continue;
			}

			// Dates without an offset are read as UTC, then normalised to UTC so they compare
			// directly with the caller's UtcNow.
			if (!DateTimeOffset.TryParseExact(text, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal,
				    out var parsed))
				throw new FormatException("Incomprehensible date");
			date = parsed.UtcDateTime;

			// An expiry at or before now is rejected.
			if (date.HasValue && date.Value <= now)
				throw new FormatException("--before date must be after --since");
		}

		return (constraint, hasDate, date);
	}

	private static readonly string[] DateFormats =
	{
		"s",
		"m",
		"M",
		"u"
	};


	/// <summary>
	/// Reads settings, replaces the exception list with the transform's result and sends it back,
	/// then waits up to 30000 ms for EventHub.g to confirm.
	/// </summary>
	public static void RunWatched(Func<AddressRule[], AddressRule[]> transform, bool enabled)
	{
		new ApplyRunner
		{
			Enabled = enabled,
			Succeeded = (_, args) =>
			{
				GuardSettings settings = args.Settings.CurrentProfile;
				settings.Exceptions = transform(settings.Exceptions);
				args.Settings.CurrentProfile = settings;
				EventHub.SaveSettings(args.Settings);
			}
		}.RunAndWait();

		// Subscribing before EventHub.RestartGeoIp() is called keeps a fast confirmation from being missed.
		CompletionGate.WaitForEvent<EventArgs>(
			handler => { EventHub.GeoIpRestarted += handler; },
			handler => { EventHub.GeoIpRestarted -= handler; },
			() => { EventHub.RestartGeoIp(); },
			30000,
			null);
	}
}

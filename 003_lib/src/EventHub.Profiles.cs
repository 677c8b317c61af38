using System;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;
using Newtonsoft.Json.Linq;

/// <summary>
/// The profile store of the service: list (112), save (114) and test of one profile (116).
/// </summary>
internal static partial class EventHub
{
	public static event EventHandler<ProgressInfo> ProfilesLoaded;
	public static event EventHandler<ProgressInfo> ProfilesSaved;
	public static event EventHandler<TableReport> ReportReady;

	public static void RequestProfiles() => Send(112);
	public static void SaveProfiles(UserProfile[] profiles, string state) => Send(114, ProgressInfo.ToXml(profiles, state));
	public static void RequestReport(UserProfile profile) => Send(116, profile.BuildReport());

	static partial void DispatchProfiles(byte code, string text)
	{
		switch (code)
		{
			case 113:
				ProfilesLoaded?.Invoke(null, ProgressInfo.Parse(text));
				break;
			case 115:
				ProfilesSaved?.Invoke(null, new ProgressInfo());
				break;
			case 117:
				ReportReady?.Invoke(null, TableReport.Parse(text));
				break;
		}
	}

	static partial void ProfileCodes(Type type, ref byte[] own)
	{
		if (type == typeof(ProgressInfo))
			own = new byte[] { 112, 114 };
	}
}

/// <summary>
/// The service's profile store: the profiles and the store's state text, which goes back unchanged
/// with a save. The root element's first attribute holds the state; each child is one profile.
/// </summary>
internal sealed class ProgressInfo : EventArgs
{
	public UserProfile[] Profiles = Array.Empty<UserProfile>();

	public string State;

	public static ProgressInfo Parse(string xml)
	{
		if (string.IsNullOrEmpty(xml))
			return new ProgressInfo();
		XmlElement root = SafeXmlDocument.Parse(xml).RootElement;
		return new ProgressInfo
		{
			State = root.Attributes.Count > 0 ? root.Attributes[0].Value : null,
			Profiles = root.ChildNodes.OfType<XmlElement>().Select(e => UserProfile.FromXml(e.OuterXml)).ToArray()
		};
	}

	public static string ToXml(UserProfile[] profiles, string state)
	{
		var builder = new StringBuilder("<profiles");
		if (state != null)
			builder.Append(" state=\"").Append(SecurityElement.Escape(state)).Append('"');
		builder.Append('>');
		foreach (var profile in profiles ?? Array.Empty<UserProfile>())
			builder.Append(profile.BuildReport());
		return builder.Append("</profiles>").ToString();
	}
}

/// <summary>
/// The result of a profile test: whether it worked, the error when not, and one row per step.
/// </summary>
internal sealed class TableReport : EventArgs
{
	public bool Succeeded;

	public ErrorInfo Error;

	public ReportRow[] Rows = Array.Empty<ReportRow>();

	public bool IsActive => Succeeded;

	public static TableReport Parse(string json)
	{
		if (string.IsNullOrEmpty(json))
			return new TableReport();
		JObject obj = JObject.Parse(json);
		var error = (string)obj["Error"];
		return new TableReport
		{
			Succeeded = (bool?)obj["Succeeded"] ?? false,
			Error = error == null ? null : ErrorInfo.Parse(error),
			Rows = obj["Rows"]?.ToObject<ReportRow[]>() ?? Array.Empty<ReportRow>()
		};
	}
}

internal sealed class ReportRow
{
	public string Name;

	public string State;

	public string Details;
}

internal sealed partial class FetchCommand
{
	/// <summary>
	/// Runs the test of the named profile on the service and waits for its result.
	/// </summary>
	private TableReport FetchItem(string name, int timeout)
	{
		UserProfile[] profiles = CompletionGate.WaitForEvent<ProgressInfo>(
			handler => EventHub.ProfilesLoaded += handler,
			handler => EventHub.ProfilesLoaded -= handler,
			EventHub.RequestProfiles,
			30000,
			null).Profiles;
		UserProfile profile = RootCommand.FindEntity(name, profiles);
		return CompletionGate.WaitForEvent<TableReport>(
			handler => EventHub.ReportReady += handler,
			handler => EventHub.ReportReady -= handler,
			() => EventHub.RequestReport(profile),
			timeout,
			null);
	}
}

using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

/// <summary>
/// Settings for one tracked profile, stored with its kind and feature flags; defaults to port 25.
/// </summary>
internal sealed partial class TrackerSettings : SettingsBase
{
	private static readonly string KindKey = StringTable.Get(3473);

	private static readonly string PayloadKey = StringTable.Get(2944);

	public ProfileClass Kind4;

	public FeatureFlags Payload = new FeatureFlags();

	public override int TypeIndex => 5;

	public override ushort[] DefaultPorts => new ushort[1] { 25 };

	protected override void WriteFields(Dictionary<string, object> a)
	{
		// Kind4 is written as its integer value, and ReadFields casts it back the same way.
		a.Add(KindKey, (int)Kind4);
		a.Add(PayloadKey, Payload);
	}

	protected override void ReadFields(JObject a)
	{
		// Hosts are never defaulted after loading; they come from the stored settings.
		UseDefaultHosts = false;
		// Throws if the key is missing, since a null token cannot be cast to int.
		Kind4 = (ProfileClass)(int)a[KindKey];
		Payload = a[PayloadKey].ToObject<FeatureFlags>();
	}

	protected override string GetTitle()
	{
		// Throws if Kind4 has no entry in the titles table.
		return ProfileClassInfo.Titles[Kind4];
	}

	protected override void AppendExtra(StringBuilder a)
	{
		a.Append(Payload.ToSummary());
	}
}

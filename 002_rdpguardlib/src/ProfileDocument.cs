using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security;
using System.Text;
using System.Xml;
using Newtonsoft.Json.Linq;

public class ProfileDocument : BaseDocument
{
	private static readonly Version MinimumVersion = new Version(8, 4, 0);
	/// <summary>
	/// Version 8.4.0 itself counts as supported.
	/// </summary>
	public bool IsSupported { get { return this.x >= MinimumVersion; } }
	public string ToVersionText() { return FormatVersion(x); }
	public string FormatVersion(Version v) { return this.a((!(v >= MinimumVersion)) ? (BaseDocument.ahg)0 : (BaseDocument.ahg)1); }
	public string Comment = String.Empty;
	public Stage Kind;
	public ActivationInfo Data;
	public static ProfileDocument Load(System.IO.Stream x) { return (ProfileDocument)BaseDocument.d(typeof(ProfileDocument), x); }
	protected override void SerializeJson(Dictionary<String, Object> y)
	{
		// The default stage is not written, and ApplyKind maps its absence back to Value0, so
		// output stays minimal and round-trips.
		if (Kind != Stage.Value0)
			y.Add(StringTable.bj(50769), (Int32)Kind);
		if (Data != null)
			y.Add(StringTable.bj(50803), GetDataFields());
		if (!String.IsNullOrEmpty(Comment))
			y.Add(StringTable.bj(50815), Comment);
	}
	protected override void SerializeXml(StringBuilder sb)
	{
		if (Kind != Stage.Value0)
			sb.AppendFormat(StringTable.bj(50811), StringTable.bj(50817), (Int32)Kind);
		if (Data != null)
		{
			sb.Append('<').Append(StringTable.bj(50829)).Append('>');
			foreach (var kv in GetDataFields())
				sb.AppendFormat(StringTable.bj(50811), kv.Key, SecurityElement.Escape(Convert.ToString(kv.Value, CultureInfo.InvariantCulture)));
			sb.Append(StringTable.bj(50899)).Append(StringTable.bj(50829)).Append('>');
		}
		if (!String.IsNullOrEmpty(Comment))
			sb.AppendFormat(StringTable.bj(50811), StringTable.bj(50910), SecurityElement.Escape(Comment));
	}
	private Dictionary<String, Object> GetDataFields()
	{
		return new Dictionary<String, Object>
		{
			{ StringTable.bj(50935), Data.Category },
			{ StringTable.bj(50999), Data.Path },
			{ StringTable.bj(50993), string.Join(StringTable.bj(50995), Data.Tags) },
			{ StringTable.bj(51005), Data.Length },
			{ StringTable.bj(50991), Data.Owner },
			{ StringTable.bj(51175), Data.CreatedAt.ToBinary() },
			{ StringTable.bj(50187), Data.IsCompressed }
		};
	}
	protected override void DeserializeJson(JObject xml)
	{
		var json = xml[StringTable.bj(50229)] as JObject;
		if (json != null)
			ReadData(key => json[key] == null ? null : json[key].ToString());
		// A missing comment loads as empty, matching serializers that skip empty comments.
		Comment = (xml[StringTable.bj(50225)] == null ? null : xml[StringTable.bj(50225)].ToString()) ?? string.Empty;
		ApplyKind(xml[StringTable.bj(50211)] == null ? null : xml[StringTable.bj(50211)].ToString());
	}
	protected override void DeserializeXml(XmlElement xml)
	{
		var element = xml[StringTable.bj(50316)];
		if (element != null)
			ReadData(key => element[key] == null ? null : element[key].InnerText);
		Comment = (xml[StringTable.bj(50315)] == null ? null : xml[StringTable.bj(50315)].InnerText) ?? string.Empty;
		ApplyKind(xml[StringTable.bj(49759)] == null ? null : xml[StringTable.bj(49759)].InnerText);
	}
	private void ApplyKind(String x)
	{
		// Only 1 and 2 are accepted; any other number, or non-numeric or missing text, falls back
		// to Value0.
		Kind = (Int32.TryParse(x, out var v) && (v == 2 || v == 1)) ? (Stage)v : Stage.Value0;
	}
	/// <summary>
	/// Length, the creation time and the compression flag are required; a missing one throws from
	/// Parse. Tags split on ',' with empty entries dropped, so "a,,b" gives two tags and a missing
	/// value gives none.
	/// </summary>
	private void ReadData(Func<String, String> lookup)
	{
		Data = new ActivationInfo
		{
			Key = s,
			Title = r,
			Category = lookup.Invoke(StringTable.bj(49731)),
			Path = lookup.Invoke(StringTable.bj(49813)),
			Tags = (lookup.Invoke(StringTable.bj(49815)) ?? string.Empty).Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries),
			Length = Int64.Parse(lookup.Invoke(StringTable.bj(49809)), CultureInfo.InvariantCulture),
			Owner = lookup.Invoke(StringTable.bj(49811)) ?? string.Empty,
			CreatedAt = DateTime.FromBinary(Int64.Parse(lookup.Invoke(StringTable.bj(49821)), CultureInfo.InvariantCulture)).ToUniversalTime(),
			IsCompressed = Boolean.Parse(lookup.Invoke(StringTable.bj(49823)))
		};
	}
}

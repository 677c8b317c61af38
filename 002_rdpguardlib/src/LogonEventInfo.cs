/*
 * Reads a logon record whose fields are keyed by each data element's name attribute. It then picks
 * an address, provider, channel and target account out of those fields. Event IDs 4624 and 4625
 * mark successful and failed logons.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Xml;

/// <summary>An event log record about a logon.</summary>
internal class LogonEventInfo : EventRecordInfo
{
	public LogonEventInfo(EventRecord entry) : base(entry)
	{
		// The base constructor has already filled Fields, and because ParseXmlData is virtual, the
		// override below did the parsing.
		base.Level = LogonEventInfo.FindAddress(this.Fields);
		if (this.Fields.TryGetValue(StringTable.Get(736), out String provider))
		{
			base.Provider = provider;
		}
		if (this.Fields.TryGetValue(StringTable.Get(794), out String channel))
		{
			this.Channel = channel;
		}
		if (this.Fields.TryGetValue(StringTable.Get(816), out String account))
		{
			this.TargetAccount = account;
		}
	}

	public String TargetAccount
	{
		get
		{
			return this.targetAccount;
		}
		private set
		{
			this.targetAccount = value;
		}
	}

	public virtual Boolean IsFailedLogon
	{
		get
		{
			return 4625 == base.EventId;
		}
	}

	public virtual Boolean IsSuccessfulLogon
	{
		get
		{
			return 4624 == base.EventId;
		}
	}

	public Boolean HasSuffixedAccount
	{
		get
		{
			// Only failed logons can qualify. EndsWith(String) compares using the current culture.
			return this.IsFailedLogon && this.TargetAccount.EndsWith(StringTable.Get(715));
		}
	}

	protected override Dictionary<String, String> ParseXmlData(String eventToXml)
	{
		return SafeXmlDocument.FromXml(eventToXml).DocumentRoot[StringTable.Get(853)]
			.Cast<XmlNode>()
			.ToDictionary(node => node.Attributes[StringTable.Get(997)].Value, node => node.InnerText);
	}

	private static IpAddressRange FindAddress(Dictionary<String, String> fields)
	{
		// The fields are tried in a fixed order and the first one present wins. The third is
		// parsed as a URL rather than a bare address. When none is present, the result is Empty.
		if (fields.ContainsKey(StringTable.Get(836)))
		{
			return IpAddressRange.Parse(fields[StringTable.Get(836)]);
		}
		if (fields.ContainsKey(StringTable.Get(842)))
		{
			return IpAddressRange.Parse(fields[StringTable.Get(842)]);
		}
		if (fields.ContainsKey(StringTable.Get(867)))
		{
			return IpAddressRange.ParseFromUrl(fields[StringTable.Get(867)]);
		}
		if (fields.ContainsKey(StringTable.Get(926)))
		{
			return IpAddressRange.Parse(fields[StringTable.Get(926)]);
		}
		return IpAddressRange.Empty;
	}

	private String targetAccount = String.Empty;
}

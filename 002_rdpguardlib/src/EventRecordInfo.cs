/*
 * Copies one event log record's ID, record number, activity ID and creation time into fields, then
 * turns the record's XML form into a dictionary of data fields. The two steps are guarded
 * separately, so a failure while reading the header values still lets the data fields load, and
 * the reverse. Subclasses replace ParseXmlData to key the fields differently and to fill Level,
 * Provider and Channel from them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Xml;

/// <summary>The fields of one event log record.</summary>
internal class EventRecordInfo
{
	public EventRecordInfo(EventRecord entry)
	{
		// With a null record nothing is assigned, so Fields stays null and the other values keep
		// their defaults.
		if (null == entry)
		{
			Logger.Error(StringTable.Get(54175));
			return;
		}
		try
		{
			// An Id of zero or less leaves EventId at zero. Larger values keep only their low 16
			// bits, so 70000 becomes 4464.
			if (entry.Id > 0)
			{
				this.EventId = (UInt16)entry.Id;
			}
			if (entry.RecordId.HasValue)
			{
				this.RecordNumber = entry.RecordId.Value;
			}
			if (entry.ActivityId.HasValue)
			{
				this.ActivityId = entry.ActivityId.ToString();
			}
			if (entry.TimeCreated.HasValue)
			{
				this.TimeCreated = entry.TimeCreated.Value;
			}
		}
		catch (Exception e)
		{
			Logger.Error(String.Format(StringTable.Get(54189), e));
		}
		try
		{
			// Fields is readonly, so this is the only place it gets a value.
			this.Fields = this.ParseXmlData(entry.ToXml());
		}
		catch (Exception e)
		{
			Logger.Error(String.Format(StringTable.Get(54210), e));
		}
	}

	public IpAddressRange Level
	{
		get
		{
			return this.level;
		}
		protected set
		{
			this.level = value;
		}
	}

	public String Provider
	{
		get
		{
			return this.provider;
		}
		protected set
		{
			this.provider = value;
		}
	}

	public String Channel
	{
		get
		{
			return this.channel;
		}
		protected set
		{
			this.channel = value;
		}
	}

	/// <summary>Whether the record was created less than ten minutes from now.</summary>
	public Boolean IsRecent
	{
		get
		{
			// Duration makes the gap absolute, so a time up to ten minutes in the future also
			// counts. The MinValue default is never recent.
			return (DateTime.Now - this.TimeCreated).Duration().TotalMinutes < 10d;
		}
	}

	protected virtual Dictionary<String, String> ParseXmlData(String eventToXml)
	{
		Dictionary<String, String> eventData = new Dictionary<String, String>();
		XmlElement eventFormatted = SafeXmlDocument.FromXml(eventToXml).DocumentRoot[StringTable.Get(53275)];
		// Keys are the child positions as text ("0", "1" and so on), in document order.
		for (Int32 i = 0; i < eventFormatted.ChildNodes.Count; ++i)
		{
			eventData.Add(i.ToString(), eventFormatted.ChildNodes[i].InnerText);
		}
		return eventData;
	}

	public override String ToString()
	{
		return String.Format(StringTable.Get(53340), this.EventId, this.ActivityId, this.TimeCreated, this.RecordNumber, this.Level);
	}

	/// <summary>Event identifier.</summary>
	public UInt16 EventId;

	/// <summary>Number of the record in its log.</summary>
	public Int64 RecordNumber;

	private IpAddressRange level = IpAddressRange.Empty;
	private String provider = Alert.Unknown;
	private String channel = String.Empty;

	public String ActivityId = String.Empty;

	public DateTime TimeCreated = DateTime.MinValue;

	/// <summary>The event data of the record.</summary>
	public readonly Dictionary<String, String> Fields;
}

/*
 * Represents one log entry, made of a co kind, a message and a timestamp, in three forms: a
 * one-line text (ToString builds one and Parse reads one), an element built by Serialize and read
 * by FromXml, and the shared Empty instance that Parse returns for any input it rejects.
 * TypeRegistry supplies the kind's label in both text directions. The element form keeps the full
 * DateTime, while ToString writes the time only down to the second.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;

public class LogEntry
{
	public co Kind;

	private string message = string.Empty;

	private DateTime timestamp = DateTime.Now;

	public LogEntry(co kind, string message)
	{
		this.Kind = kind;
		this.message = message;
	}

	/// <summary>
	/// Used only by Empty and by FromXml, which then sets all three fields.
	/// </summary>
	private LogEntry()
	{
	}

	public bool IsEmpty
	{
		get
		{
			return string.IsNullOrEmpty(this.message);
		}
	}

	public override string ToString()
	{
		return ResourceStringTable.GetString(28275) + TypeRegistry.Instance[this.Kind] + ResourceStringTable.GetString(28277) + string.Format(ResourceStringTable.GetString(28280), new object[]
		{
			this.timestamp.Year,
			this.timestamp.Month,
			this.timestamp.Day,
			this.timestamp.Hour,
			this.timestamp.Minute,
			this.timestamp.Second
		}) + this.message;
	}

	public static LogEntry Parse(string text)
	{
		LogEntry result;
		if (string.IsNullOrEmpty(text))
		{
			result = LogEntry.Empty;
		}
		else
		{
			// Text shorter than 16 characters is rejected before any substring is taken, so the
			// fixed offsets 1 and 5 below stay in range.
			if (text.Length >= 16)
			{
				// The character at index 1 is looked up as a label; co.e, the extra value
				// TypeRegistry passes to its base, counts as no match.
				co key = TypeRegistry.Instance[text.Substring(1, 1)];
				if (co.e == key)
				{
					result = LogEntry.Empty;
				}
				else
				{
					// The timestamp runs from index 5 up to the first ']' at or after it. If ']'
					// is at index 24, characters 5 to 23 go to DateTime.TryParse, and everything
					// after index 24, trimmed, becomes the message; a ']' at index 5 or no ']' at
					// all fails the num2 > num test.
					int num = 5;
					int num2 = text.IndexOf(']', num);
					DateTime dateTime;
					if (num2 > num && DateTime.TryParse(text.Substring(num, num2 - num), out dateTime))
					{
						string entryText = text.Substring(num2 + 1).Trim();
						LogEntry result2 = new LogEntry(key, entryText);
						result2.timestamp = dateTime;
						result = result2;
					}
					else
					{
						result = LogEntry.Empty;
					}
				}
			}
			else
			{
				result = LogEntry.Empty;
			}
		}
		return result;
	}

	public string Serialize()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append(ResourceStringTable.GetString(28226));
		// Kind is written as its integer, the message as Base64 of its UTF-8 bytes so any
		// characters survive inside the element, and the timestamp through ToBinary, which keeps
		// the ticks and the DateTimeKind.
		stringBuilder.AppendFormat(ResourceStringTable.GetString(28230), ResourceStringTable.GetString(28213), (int)this.Kind);
		stringBuilder.AppendFormat(ResourceStringTable.GetString(28230), ResourceStringTable.GetString(28215), Convert.ToBase64String(Encoding.UTF8.GetBytes(this.message)));
		stringBuilder.AppendFormat(ResourceStringTable.GetString(28230), ResourceStringTable.GetString(28217), this.timestamp.ToBinary());
		stringBuilder.Append(ResourceStringTable.GetString(28219));
		return stringBuilder.ToString();
	}

	public static LogEntry FromXml(string xml)
	{
		// A missing child makes the indexer return null and InnerText throw, and a bad number or
		// bad Base64 throws from its parse call, so no partly filled entry is returned.
		XmlElement element = XmlLoader.FromXml(xml).Root;
		return new LogEntry
		{
			Kind = (co)int.Parse(element[ResourceStringTable.GetString(28192)].InnerText),
			message = Encoding.UTF8.GetString(Convert.FromBase64String(element[ResourceStringTable.GetString(28194)].InnerText)),
			timestamp = DateTime.FromBinary(long.Parse(element[ResourceStringTable.GetString(28196)].InnerText))
		};
	}

	/// <summary>
	/// One shared object: every rejected Parse returns this same instance, so a change made to it
	/// is seen by every holder.
	/// </summary>
	public static LogEntry Empty = new LogEntry();
}

/*
 * Represents one timestamped entry with a Phase kind and message text, and converts it in two
 * ways. ToString and Parse handle a bracketed display line, using ErrorMessages.Instance in both
 * directions to map the kind. Serialize and Deserialize handle an element form that stores the
 * kind as an integer, the message in base64 and the time as a binary long. Parse rejects bad input
 * by returning the shared Empty instance, while Deserialize lets parse errors propagate.
 */
using System;
using System.Text;
using System.Xml;

internal sealed class CacheEntry4
{
	/// <summary>
	/// Sentinel that Parse returns for every rejected input; its message is empty, so IsEmpty
	/// reports true.
	/// </summary>
	public static CacheEntry4 Empty = new CacheEntry4();
	public Phase Kind;
	private string message = string.Empty;
	/// <summary>
	/// Holds the local time when the object is built; Parse and Deserialize replace it with the
	/// stored stamp.
	/// </summary>
	private DateTime time = DateTime.Now;
	public CacheEntry4(Phase kind, string text)
	{
		Kind = kind;
		message = text;
	}

	private CacheEntry4()
	{
	}

	public bool IsEmpty
	{
		get
		{
			// Any entry built with null or empty text also counts as empty, not only the Empty
			// instance.
			return string.IsNullOrEmpty(message);
		}
	}

	public override string ToString()
	{
		return StringTable.bj(57395) + ErrorMessages.Instance[Kind] + StringTable.bj(59571) + string.Format(StringTable.bj(59688), time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second) + message;
	}

	public static CacheEntry4 Parse(string text)
	{
		if (string.IsNullOrEmpty(text) || text.Length < 16)
		{
			return Empty;
		}
		// The kind is the single character at index 1, mapped back to a Phase.
		var num2 = ErrorMessages.Instance[text.Substring(1, 1)];
		if (Phase.Unknown == num2)
		{
			return Empty;
		}
		// The timestamp starts at index 5 and runs to the first ']' after it: a ']' at index 24
		// gives Substring(5, 19), while a missing bracket (-1) fails the check below.
		var num = 5;
		var num3 = text.IndexOf(']', num);
		if (num3 <= num || !DateTime.TryParse(text.Substring(num, num3 - num), out var now))
		{
			return Empty;
		}
		var description = text.Substring(num3 + 1).Trim();
		return new CacheEntry4(num2, description) { time = now };
	}

	public string Serialize()
	{
		var stringBuilder = new StringBuilder();
		stringBuilder.Append(StringTable.bj(59773));
		stringBuilder.AppendFormat(StringTable.bj(59771), StringTable.bj(59754), (int)Kind);
		// Base64 of the UTF-8 bytes keeps markup characters in the message from breaking the
		// element.
		stringBuilder.AppendFormat(StringTable.bj(59771), StringTable.bj(59780), Convert.ToBase64String(Encoding.UTF8.GetBytes(message)));
		// ToBinary keeps the DateTimeKind with the ticks, so FromBinary restores the same value.
		stringBuilder.AppendFormat(StringTable.bj(59771), StringTable.bj(59782), time.ToBinary());
		stringBuilder.Append(StringTable.bj(59776));
		return stringBuilder.ToString();
	}

	/// <summary>
	/// A missing child element makes the indexer return null and throws, and malformed numbers or
	/// base64 throw FormatException.
	/// </summary>
	public static CacheEntry4 Deserialize(string xml)
	{
		XmlElement documentElement = SafeXmlDocument.FromXml(xml).DocumentRoot;
		return new CacheEntry4
		{
			Kind = (Phase)int.Parse(documentElement[StringTable.bj(59830)].InnerText), message = Encoding.UTF8.GetString(Convert.FromBase64String(documentElement[StringTable.bj(59834)].InnerText)), time = DateTime.FromBinary(long.Parse(documentElement[StringTable.bj(59812)].InnerText))
		};
	}
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security;
using System.Text;
using System.Xml;

public abstract partial class BackgroundTask : ServiceTask
{
	protected abstract string SerializeTaskDetails();

	protected abstract BackgroundTask DeserializeTask(string xml);

	protected abstract void ToHRDictInternal(Dictionary<string, object> dictionary, bool humanReadable = true);

	protected abstract void FromHRDictInternal(Dictionary<string, object> dictionary);

	/// <summary>
	/// Strips the secret field of bu, bs or br from error text. Other task types pass a null
	/// secret.
	/// </summary>
	protected override string SanitizeError(string error)
	{
		string secret;
		bu first = this as bu;
		if (first != null)
		{
			secret = first.l;
		}
		else
		{
			bs second = this as bs;
			if (second != null)
			{
				secret = second.h;
			}
			else
			{
				br third = this as br;
				secret = third != null ? third.e : null;
			}
		}
		return ValueRule.StripTokens(error, new string[] { secret });
	}

	/// <summary>
	/// Task-entry placeholders are replaced only when Context is a CacheEntry. Machine name and
	/// record count are always replaced.
	/// </summary>
	protected string ExpandTokens(string text)
	{
		CacheEntry entry = this.Context as CacheEntry;
		if (entry != null)
		{
			// Account placeholders are left untouched when aqq is null.
			if (entry.aqq != null)
			{
				text = text.Replace(StringTable.bj(28949), entry.aqq.Kind.h());
				text = text.Replace(StringTable.bj(28966), entry.aqq.Account);
				text = text.Replace(StringTable.bj(28991), entry.aqq.Url);
				text = text.Replace(StringTable.bj(28975), entry.aqq.Label);
			}
			text = text.Replace(StringTable.bj(29010), entry.aqr.ToString());
			text = text.Replace(StringTable.bj(28999), entry.n_.ToString());
			// The UTC forms use the invariant culture, so their text does not vary with the server
			// locale. The plain forms above use the current culture.
			text = text.Replace(StringTable.bj(29046), entry.aqr.ToUniversalTime().ToString(StringTable.bj(29031), CultureInfo.InvariantCulture));
			text = text.Replace(StringTable.bj(29080), entry.n_.ToUniversalTime().ToString(StringTable.bj(29031), CultureInfo.InvariantCulture));
		}
		text = text.Replace(StringTable.bj(29067), Environment.MachineName);
		text = text.Replace(StringTable.bj(29149), RecordHub.Instance.Items.Length.ToString());
		BaseDocument document = this.Context as BaseDocument;
		if (document != null)
		{
			// Version placeholders stay unreplaced when document.x is null.
			if (document.x != null)
			{
				text = text.Replace(StringTable.bj(32412), document.x.ToString(3));
				text = text.Replace(StringTable.bj(32434), UrlBuilder.FormatVersion(document.x));
			}
			text = text.Replace(StringTable.bj(32466), document.v.ToString());
		}
		return text;
	}

	/// <summary>
	/// Unknown kinds throw StoreException instead of returning null.
	/// </summary>
	public static BackgroundTask Create(bj category)
	{
		switch (category)
		{
		case bj.a:
			return new SendMailTask();
		case bj.b:
			return new bu();
		case bj.c:
			return new ControlMessage();
		case bj.d:
			return new bs();
		case bj.e:
			return new br();
		default:
			throw new StoreException(ErrorCode.aa, Array.Empty<string>());
		}
	}

	public string ToXml()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.AppendFormat(StringTable.bj(32695), StringTable.bj(31822));
		stringBuilder.AppendFormat(StringTable.bj(31896), StringTable.bj(31932), (int)this.Kind);
		stringBuilder.AppendFormat(StringTable.bj(31896), StringTable.bj(31887), (int)this.State);
		// The failure element is written only when a failure exists. Its text is escaped to keep
		// the XML well formed.
		if (this.Failure != null)
		{
			stringBuilder.AppendFormat(StringTable.bj(31896), StringTable.bj(31905), SecurityElement.Escape(this.Failure.c()));
		}
		stringBuilder.Append(SerializeTaskDetails());
		// A null Trigger adds nothing.
		stringBuilder.Append(this.Trigger?.ToXml());
		stringBuilder.AppendFormat(StringTable.bj(31967), StringTable.bj(31822));
		return stringBuilder.ToString();
	}

	public static BackgroundTask Parse(string xml, object context = null)
	{
		XmlElement documentElement = SafeXmlDocument.FromXml(xml).DocumentElement;
		// The subclass receives the whole XML text and reads its own fields. State and Failure are
		// optional and applied afterwards.
		BackgroundTask task = BackgroundTask.Create((bj)int.Parse(documentElement[StringTable.bj(32016)].InnerText)).DeserializeTask(xml);
		if (documentElement[StringTable.bj(32005)] != null)
		{
			task.State = (Toggle)int.Parse(documentElement[StringTable.bj(32005)].InnerText);
		}
		if (documentElement[StringTable.bj(32010)] != null)
		{
			task.Failure = ErrorKind.d(documentElement[StringTable.bj(32010)].InnerText);
		}
		// Context is never serialized, so callers must supply it again after parsing.
		task.Context = context;
		task.Trigger = ValueRule.FromXml(documentElement[StringTable.bj(32048)]);
		return task;
	}

	public Dictionary<string, object> ToDictionary(bool humanReadable = false)
	{
		// The type name goes in first so FromDictionary can pick the concrete class before reading
		// subclass fields.
		Dictionary<string, object> dictionary = new Dictionary<string, object>
		{
			{
				StringTable.bj(32063),
				TaskTypeRegistry.Instance[this.Kind]
			}
		};
		this.ToHRDictInternal(dictionary, humanReadable);
		return dictionary;
	}

	public static BackgroundTask FromDictionary(Dictionary<string, object> dictionary)
	{
		object obj;
		if (dictionary.TryGetValue(StringTable.bj(32067), out obj))
		{
			BackgroundTask task = BackgroundTask.Create(TaskTypeRegistry.Instance[obj as string]);
			task.FromHRDictInternal(dictionary);
			return task;
		}
		// A dictionary without a type name cannot be rebuilt.
		throw new StoreException(ErrorCode.aa, Array.Empty<string>());
	}

	public string ToJson(bool humanReadable)
	{
		return DictionaryExtensions.FormatDictionary<object>(this.ToDictionary(humanReadable), 0, false, StringTable.bj(32072), null, false);
	}

	/// <summary>
	/// Keeps the original length. Null or empty gives an empty string.
	/// </summary>
	protected string Mask(string value)
	{
		if (!string.IsNullOrEmpty(value))
		{
			return new string('*', value.Length);
		}
		return string.Empty;
	}

	public object Context;

	internal ValueRule Trigger;
}

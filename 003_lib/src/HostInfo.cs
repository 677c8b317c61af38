using System;
using System.Linq;
using System.Net;

/// <summary>
/// A list of hosts, one host name or IP address a line; blank lines and lines starting with '#'
/// are kept but are not items.
/// </summary>
internal sealed class HostInfo : TextEditor
{
	private readonly string source;

	public HostInfo(string text) : base(text ?? string.Empty)
	{
		source = text ?? string.Empty;
	}

	protected override bool IsValidItem(string line)
	{
		return base.IsValidItem(line) && !line.TrimStart().StartsWith("#", StringComparison.Ordinal);
	}

	public override void ValidateItem(string line)
	{
		base.ValidateItem(line);
		string host = line.Trim();
		IPAddress address;
		if (!IPAddress.TryParse(host, out address) && Uri.CheckHostName(host) != UriHostNameType.Dns)
			throw new FormatException("Not a host name or IP address: " + host);
	}

	/// <summary>
	/// Checks one line before it is added.
	/// </summary>
	public static void a(string line)
	{
		new HostInfo(string.Empty).ValidateItem(line);
	}

	public string Display => Count + (Count == 1 ? " host" : " hosts");

	public string DisplayName => Display;

	public string Name => Display;

	/// <summary>
	/// Adds the line at the end.
	/// </summary>
	public string d(string line)
	{
		return AppendItem(line);
	}

	/// <summary>
	/// Inserts the line before item number index (1 is the first); an index past the end adds it
	/// at the end.
	/// </summary>
	public string e(int index, string line)
	{
		ValidateItem(line);
		if (index > Count)
			return AppendItem(line);
		string newline = source.Contains("\r\n") ? "\r\n" : "\n";
		var lines = source.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).ToList();
		int item = 0;
		for (int i = 0; i < lines.Count; i++)
		{
			if (IsValidItem(lines[i]) && ++item == index)
			{
				lines.Insert(i, line);
				break;
			}
		}
		return string.Join(newline, lines);
	}

	/// <summary>
	/// Keeps the first length items and drops the items after them.
	/// </summary>
	public string f(int length)
	{
		string text = source;
		var editor = this;
		while (editor.Count > length)
		{
			text = editor.RemoveItem(editor.Count);
			editor = new HostInfo(text);
		}
		return text;
	}
}

/*
 * Line-oriented editor that numbers only the lines IsValidItem accepts, so subclasses can exclude
 * lines by overriding it. Every query runs the line regex over the stored text again. The edit
 * methods return a new string and leave the instance unchanged, so callers must write the result
 * back themselves.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

internal class TextEditor
{
	private string text;
	public TextEditor(string data)
	{
		this.text = data;
	}

	private Match[] Matches
	{
		get
		{
			// Group 1 is the line content, and a lone \r stays inside it. Group 2 is the line
			// break, or empty at the end of the text. The zero-length match after a final newline
			// is dropped, but blank lines keep their break and remain.
			return Enumerable.Cast<Match>(Regex.Matches(this.text, "^((?:[^\\r\\n]|\\r(?!\\n))*)((?:\\r\\n|\\r|\\n)|$)", RegexOptions.Multiline)).Where(m => m.Length > 0).ToArray<Match>();
		}
	}

	public string[] Items
	{
		get
		{
			return Enumerable.ToArray<string>(Enumerable.Where<string>(Enumerable.Select<Match, string>(this.Matches, m => m.Groups[1].Value), (string a) => this.IsValidItem(a)));
		}
	}

	public int Count
	{
		get
		{
			return this.Items.Length;
		}
	}

	protected virtual bool IsValidItem(string line)
	{
		return !string.IsNullOrWhiteSpace(line);
	}

	public static int ParsePositiveInt(string row)
	{
		int result;
		bool flag = !int.TryParse(row, out result) || result < 1;
		if (flag)
		{
			throw new FormatException("Invalid row number.");
		}
		return result;
	}

	public virtual void ValidateItem(string line)
	{
		// Rejecting \r and \n keeps each item to one line, so an edit cannot shift the numbering
		// of other lines.
		bool flag = !this.IsValidItem(line) || line.IndexOfAny(new char[] { '\r', '\n' }) >= 0;
		if (flag)
		{
			throw new FormatException("Invalid line supplied.");
		}
	}

	public void ValidateAll()
	{
		Match[] array = this.Matches;
		int i = 0;
		int lineNumber = 0;
		while (i < array.Length)
		{
			Match match = array[i];
			lineNumber++;
			bool flag = this.IsValidItem(match.Groups[1].Value);
			if (flag)
			{
				try
				{
					this.ValidateItem(match.Groups[1].Value);
				}
				catch (Exception ex)
				{
					throw new FormatException(string.Format("Error parsing host file line {0:N0}. {1}", lineNumber, ex.Message), ex);
				}
			}
			i++;
		}
	}

	public string ToNumberedText()
	{
		bool flag = this.text.Length == 0;
		string result;
		if (flag)
		{
			result = "There are no lines to display.";
		}
		else
		{
			int num = this.Count;
			// Numbers are padded to the digit count of the item total, so 12 items print " 1. "
			// through "12. ".
			int numberColumnWidth = num.ToString().Length;
			int lineCount = 0;
			StringBuilder stringBuilder = new StringBuilder();
			Match[] array = this.Matches;
			int i = 0;
			while (i < array.Length)
			{
				Match match = array[i];
				string value = match.Groups[1].Value;
				bool flag2 = this.IsValidItem(value);
				if (flag2)
				{
					stringBuilder.Append((++lineCount).ToString().PadLeft(numberColumnWidth) + ". ");
				}
				else
				{
					bool flag3 = !string.IsNullOrWhiteSpace(value);
					if (flag3)
					{
						// Lines that are not items but are not blank are indented to line up with
						// the numbered text.
						stringBuilder.Append(' ', numberColumnWidth + 2);
					}
				}
				stringBuilder.Append(match.Value);
				i++;
			}
			result = stringBuilder.ToString();
		}
		return result;
	}

	public string AppendItem(string line)
	{
		this.ValidateItem(line);
		Match match = Enumerable.FirstOrDefault<Match>(this.Matches, (Match m) => m.Groups[2].Length > 0);
		// Reuses the first line break found in the text, or \r\n when there is none, so "a\nb"
		// plus "c" gives "a\nb\nc".
		string newlineFormat = (match != null) ? match.Groups[2].Value : null;
		bool flag = newlineFormat == null;
		if (flag)
		{
			newlineFormat = "\r\n";
		}
		string eol = newlineFormat;
		return this.text + ((this.text.Length == 0 || this.text.EndsWith("\r\n") || this.text.EndsWith("\n")) ? string.Empty : eol) + line;
	}

	public string ReplaceItem(int row, string line)
	{
		this.ValidateItem(line);
		Match match = this.FindItem(row);
		// Only group 1 is replaced, so the line's terminator is kept.
		return this.text.Remove(match.Index, match.Groups[1].Length).Insert(match.Index, line);
	}

	public string RemoveItem(int row)
	{
		Match match = this.FindItem(row);
		// The whole match is removed, terminator included, so removing row 2 of "a\r\nb" leaves
		// "a\r\n".
		return this.text.Remove(match.Index, match.Length);
	}

	private Match FindItem(int row)
	{
		Match[] array = Enumerable.ToArray<Match>(Enumerable.Where<Match>(this.Matches, m => this.IsItemMatch(m)));
		bool flag = row < 1 || row > array.Length;
		if (flag)
		{
			throw new ArgumentException("Row number is out of range.");
		}
		return array[row - 1];
	}

	private bool IsItemMatch(Match m)
	{
		return this.IsValidItem(m.Groups[1].Value);
	}
}

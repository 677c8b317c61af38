/*
 * Console output helpers that write text in a given foreground color and then restore the previous
 * color.
 */
using System;

internal static class ConsoleWriter
{
	public static void WriteColored(ConsoleColor color, string text)
	{
		ConsoleColor resetColor = Console.ForegroundColor;
		Console.ForegroundColor = color;
		Console.Write(text);
		Console.ForegroundColor = resetColor;
	}

	/// <summary>
	/// If colored output throws, the plain message goes to standard error instead, and a failure
	/// there is ignored.
	/// </summary>
	public static void WriteWarning(string message)
	{
		try
		{
			ConsoleWriter.WriteColored(ConsoleColor.Yellow, message);
		}
		catch
		{
			try
			{
				Console.Error.WriteLine(message);
			}
			catch
			{
			}
		}
	}

	public static void WriteError(string message)
	{
		ConsoleWriter.WriteColored(ConsoleColor.Red, message);
	}

	public static void WriteMarkup(string markup)
	{
		// Even segments are plain text and odd ones read "Name]text", so
		// "a&color;&lt;Red]b&color;&gt;c" writes a, then b in red, then c. An unknown color name
		// makes Enum.Parse throw.
		string[] array = markup.Split(new string[]
		{
			"&color;&lt;",
			"&color;&gt;"
		}, StringSplitOptions.None);
		int i = 0;
		while (i < array.Length)
		{
			bool flag = i % 2 == 0;
			if (flag)
			{
				Console.Write(array[i]);
			}
			else
			{
				string colorName = array[i].Split(new char[]
				{
					']'
				})[0];
				string text = array[i].Substring(colorName.Length + 1);
				ConsoleWriter.WriteColored((ConsoleColor)Enum.Parse(typeof(ConsoleColor), colorName), text);
			}
			i++;
		}
		Console.WriteLine();
	}
}

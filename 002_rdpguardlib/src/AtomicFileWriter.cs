/*
 * Writes a file by having a caller fill a sibling temp path, then swapping it in with File.Replace
 * or File.Move, and removes the temp file afterward whatever happened. DeleteTempFilesIn sweeps
 * leftover temp files from a folder, and deletion failures are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;

internal static class AtomicFileWriter
{
	public static void WriteAllTextAtomic(string path, string text)
	{
		AtomicFileWriter.ReplaceFileAtomically(path, new Action<string>(tempPath => File.WriteAllText(tempPath, text)));
	}

	/// <summary>
	/// If action throws, the existing target stays untouched and the exception propagates after the
	/// temp file is cleaned up.
	/// </summary>
	public static void ReplaceFileAtomically(string path, Action<string> action)
	{
		string tempPath = path + StringTable.bj(53661);
		try
		{
			action(tempPath);
			if (File.Exists(path))
			{
				File.Replace(tempPath, path, null);
			}
			else
			{
				File.Move(tempPath, path);
			}
		}
		finally
		{
			AtomicFileWriter.DeleteQuietly(tempPath);
		}
	}

	private static void DeleteQuietly(string path)
	{
		try
		{
			if (File.Exists(path))
			{
				File.Delete(path);
			}
		}
		catch (Exception ex)
		{
			Logger.j(string.Format(StringTable.bj(53647), path, ex));
		}
	}

	public static void DeleteTempFilesIn(string path)
	{
		try
		{
			using (IEnumerator<string> enumerator = Directory.EnumerateFiles(path, StringTable.bj(53714)).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					string value = enumerator.Current;
					// Only files whose names end with the suffix are removed, compared without
					// regard to case.
					if (value.EndsWith(StringTable.bj(56515), StringComparison.OrdinalIgnoreCase))
					{
						AtomicFileWriter.DeleteQuietly(value);
					}
				}
			}
		}
		catch (Exception ex)
		{
			Logger.j(string.Format(StringTable.bj(56520), path, ex));
		}
	}
}

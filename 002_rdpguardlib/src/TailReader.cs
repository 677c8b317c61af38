/*
 * Reads the non-blank lines of a file that other processes may still be writing, and remembers the
 * stream length reached so that later incremental reads return only appended lines. With the
 * default negative position, the first incremental read starts at the current end and returns
 * nothing. ReadAllLines rereads the file from the start and also moves the position to the end.
 */
using System;
using System.Collections.Generic;
using System.IO;

internal sealed class TailReader
{
	private string filePath;

	private long position;

	public string FilePath
	{
		get
		{
			return this.filePath;
		}
		private set
		{
			this.filePath = value;
		}
	}

	public bool IsRecent => (DateTime.Now - File.GetCreationTime(this.FilePath)).TotalMinutes < 1.0;

	public TailReader(string filePath, long position = -1L)
	{
		this.FilePath = filePath;
		this.position = position;
	}

	public string[] ReadNewLines()
	{
		return this.ReadLines(true);
	}

	public string[] ReadAllLines()
	{
		return this.ReadLines(false);
	}

	private string[] ReadLines(bool incremental)
	{
		List<string> list = new List<string>();
		if (!File.Exists(this.FilePath))
		{
			return list.ToArray();
		}
		try
		{
			// FileShare.ReadWrite lets the file be opened while another process holds it open for
			// writing.
			using (FileStream fileStream = File.Open(this.FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				if (incremental)
				{
					if (this.position < 0)
					{
						this.position = fileStream.Length;
					}
					// A position past the end means the file shrank, so reading restarts from the
					// beginning.
					if (this.position > fileStream.Length)
					{
						this.position = 0L;
					}
					if (this.position > 0)
					{
						if (fileStream.Length <= this.position)
						{
							return new string[0];
						}
						fileStream.Seek(this.position, SeekOrigin.Begin);
					}
				}
				StreamReader streamReader = new StreamReader(fileStream);
				string text;
				while ((text = streamReader.ReadLine()) != null)
				{
					text = text.Trim().Trim(new char[]
					{
						'\0'
					});
					if (!string.IsNullOrEmpty(text))
					{
						list.Add(text);
					}
				}
				this.position = fileStream.Length;
			}
		}
		catch (Exception ex)
		{
			Logger.Error(string.Format(StringTable.Get(60780), this.FilePath, ex));
		}
		return list.ToArray();
	}
}

/*
 * Keeps a table from integer keys to string arrays, loaded from an XML file when the store is
 * built and written back in full on every change. The constructor reads the file with DTDs and
 * external resolution turned off and a size cap. On any failure it clears what was read and logs,
 * so the store starts empty. Reads and writes share one lock. SetValues updates memory first, then
 * hands Save to AtomicFileWriter, which calls it with the path to write.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

/// <summary>
/// A persisted service configuration file.
/// </summary>
sealed class SettingsStore
{
	private readonly string filePath;
	
	/// <summary>
	/// The shared instance and its file load are created on the first read of Instance.
	/// </summary>
	private static readonly Lazy<SettingsStore> instance = new Lazy<SettingsStore>(() => new SettingsStore(Path.Combine(SecureFileOps.AppDataRoot, StringTable.bj(50794))));

	private readonly object syncRoot = new object();
	/// <summary>
	/// Keys are unique. A duplicate key in the file makes Add throw, and the catch then empties the
	/// whole table.
	/// </summary>
	private readonly Dictionary<int, string[]> values = new Dictionary<int, string[]>();

	/// <summary>
	/// The default instance.
	/// </summary>
	public static SettingsStore Instance
	{
		get { return instance.Value; }
	}

	/// <summary>
	/// Default constructor.
	/// </summary>
	/// <param name="path">The path to the underlying file.</param>
	public SettingsStore(string path)
	{
		this.filePath = path;
		
		try
		{
			if (!File.Exists(this.filePath))
				return;

			using (var file = XmlReader.Create(this.filePath, new XmlReaderSettings {DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, MaxCharactersInDocument = 65536}))
			{
				XmlDocument document = new XmlDocument {XmlResolver = null};
				document.Load(file);

				XmlElement root = document.DocumentElement;
				if (root?.Name != StringTable.bj(56639) || root.GetAttribute(StringTable.bj(56613)) != StringTable.bj(56621))
					throw new InvalidDataException(StringTable.bj(56703));

				foreach (XmlElement element in root.SelectNodes(StringTable.bj(56713)))
				{
					// A missing or non-numeric key attribute throws here, which also discards
					// every entry read so far.
					int key = int.Parse(element.GetAttribute(StringTable.bj(56759)), System.Globalization.CultureInfo.InvariantCulture);
					values.Add(key, System.Linq.Enumerable.ToArray<string>(System.Linq.Enumerable.Cast<System.Xml.XmlElement>(element.SelectNodes(StringTable.bj(56754))).Select(a => a.InnerText)));
				}
			}
		}
		catch (Exception exception)
		{
			this.values.Clear();
			Logger.j(StringTable.bj(56760) + exception.Message);
		}
	}
	
	/// <summary>
	/// Gets the value of a specific key.
	/// </summary>
	/// <param name="id">The identifier of the desired value.</param>
	public string[] GetValues(int id)
	{
		// Cloning means callers cannot change the stored arrays through the returned one.
		lock (this.syncRoot)
			return this.values.TryGetValue(id, out var value) ? (string[])value.Clone() : System.Array.Empty<string>();
	}

	/// <summary>
	/// Sets the persistent value of a specific key.
	/// </summary>
	/// <param name="id">The identifier of the stored value.</param>
	/// <param name="value">The value to store.</param>
	public bool SetValues(int id, params string[] value)
	{
		lock (this.syncRoot)
		{
			// The new value stays in memory even when the file write below fails and false is
			// returned.
			this.values[id] = (string[])value.Clone();

			try
			{
				AtomicFileWriter.ReplaceFileAtomically(this.filePath, this.Save);
				return true;
			}
			catch (Exception exception)
			{
				Logger.j(StringTable.bj(55869) + exception.Message);
				return false;
			}
		}
	}

	#region Privates
	private void Save(string path)
	{
		using (var output = XmlWriter.Create(path, new XmlWriterSettings {Indent = true}))
			{
				output.WriteStartElement(StringTable.bj(56216));
				output.WriteAttributeString(StringTable.bj(50778), StringTable.bj(50754));

			// Entries are written in key order, so the same contents always give the same file.
			foreach (var pair in System.Linq.Enumerable.OrderBy<System.Collections.Generic.KeyValuePair<int, string[]>, int>(this.values, a => a.Key))
			{
				output.WriteStartElement(StringTable.bj(50764));
				output.WriteAttributeString(StringTable.bj(50762), pair.Key.ToString(System.Globalization.CultureInfo.InvariantCulture));

				for (int i = 0; i < pair.Value.Length; i++)
				{
					// Null elements are written as empty strings, so they read back as empty
					// strings.
					output.WriteElementString(StringTable.bj(50805), pair.Value[i] ?? string.Empty);
				}

				output.WriteEndElement();
			}

			output.WriteEndElement();
		}
	}
	#endregion
}

/*
 * Fills a settings object from an encrypted file while the derived class is being constructed, and
 * writes it back on SaveToFile. The constructor picks a per-user or machine-wide folder, tries the
 * primary file name with 4 as the version argument, and falls back to a second name with 3. The
 * text goes through CipherDispatcher with one key shared by all stores, then through LoadFromXml,
 * which hands each ConfigNode the child element named after it. SerializeFields and SaveToFile
 * reverse this, always with the primary name and 4.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

/// <summary>
/// Persists the public instance fields of type ConfigNode from the derived class; other public fields are
/// skipped when loading and when saving.
/// </summary>
public abstract class SettingsStore
{
	private static readonly string encryptionKey;

	private string directoryPath;

	private string filePath;

	private static readonly object syncRoot;

	/// <summary>
	/// cu.a leads under the per-user ApplicationData folder and cu.b under CommonApplicationData,
	/// each joined with a resource name that has one substring removed. Any other value throws
	/// NotSupportedException, and the folder is created if it is missing.
	/// </summary>
	private static string GetDirectory(cu location)
	{
		string text = string.Empty;
		switch (location)
		{
		case cu.a:
			text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ResourceStringTable.GetString(28660).Replace(ResourceStringTable.GetString(28669), ""));
			break;
		case cu.b:
			text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ResourceStringTable.GetString(28660).Replace(ResourceStringTable.GetString(28669), ""));
			break;
		}
		if (string.IsNullOrEmpty(text))
		{
			throw new NotSupportedException(ResourceStringTable.GetString(28671));
		}
		if (!Directory.Exists(text))
		{
			Directory.CreateDirectory(text);
		}
		return text;
	}

	public string DirectoryPath
	{
		get
		{
			return this.directoryPath;
		}
		private set
		{
			this.directoryPath = value;
		}
	}

	private string FilePath
	{
		get
		{
			return this.filePath;
		}
		set
		{
			this.filePath = value;
		}
	}

	private string TempFilePath
	{
		get
		{
			return this.FilePath + ResourceStringTable.GetString(28633);
		}
	}

	/// <summary>
	/// Derived field initializers run before this base constructor, so only ConfigNode fields set
	/// in initializers exist during the load; a field assigned in the derived constructor body is
	/// still null here and receives no stored value.
	/// </summary>
	protected SettingsStore(cu location, string name)
	{
		try
		{
			this.DirectoryPath = SettingsStore.GetDirectory(location);
			this.FilePath = Path.Combine(this.DirectoryPath, name + ResourceStringTable.GetString(28638));
			// A true result, meaning the primary file existed, skips the fallback name.
			if (!this.TryLoad(this.FilePath, 4))
			{
				string text = Path.Combine(this.DirectoryPath, name + ResourceStringTable.GetString(28619));
				this.TryLoad(text, 3);
			}
		}
		catch (Exception ex)
		{
			// A failure while finding, reading, decrypting or parsing goes to ck.a and is not
			// rethrown, so construction finishes with whatever values the fields hold at that
			// point.
			ck.a(ex);
		}
	}

	public void LoadFromXml(string xml)
	{
		XmlElement element = XmlLoader.FromXml(xml).Root;
		FieldInfo[] fields = base.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
		int i = 0;
		while (i < fields.Length)
		{
			// Fields of other types, and fields that are null, fail the as-cast and are skipped.
			ConfigNode setting = fields[i].GetValue(this) as ConfigNode;
			if (setting != null)
			{
				setting.ReadXml(element[setting.Name]);
			}
			i++;
		}
	}

	public string SerializeFields()
	{
		string text = ResourceStringTable.GetString(28600);
		IEnumerable<object> values = base.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public).Select(this.GetFieldValue);
		IEnumerable<ConfigNode> settings = values.Where(value => value is ConfigNode).Cast<ConfigNode>();
		return text + string.Join(null, settings.Select(setting => setting.ToXml())) + ResourceStringTable.GetString(28604);
	}

	public void SaveToFile()
	{
		// The lock object is static, so loads and saves from every store instance run one at a
		// time.
		object lockObject = SettingsStore.syncRoot;
		lock (lockObject)
		{
			// The data is written to the temp path first, so if the write throws, the existing
			// file stays untouched; Copy with overwrite then replaces it.
			File.WriteAllText(this.TempFilePath, CipherDispatcher.Encrypt(this.SerializeFields(), SettingsStore.encryptionKey, 4));
			File.Copy(this.TempFilePath, this.FilePath, true);
		}
	}

	private bool TryLoad(string path, int version)
	{
		object obj = SettingsStore.syncRoot;
		lock (obj)
		{
			if (File.Exists(path))
			{
				// A read or decrypt failure throws out of this method rather than returning false.
				this.LoadFromXml(CipherDispatcher.Decrypt(File.ReadAllText(path), SettingsStore.encryptionKey, version));
			}
		}
		return File.Exists(path);
	}

	static SettingsStore()
	{
		SettingsStore.encryptionKey = ResourceStringTable.GetString(28577);
		object obj = new object();
		SettingsStore.syncRoot = obj;
	}

	private object GetFieldValue(FieldInfo field)
	{
		return field.GetValue(this);
	}
}

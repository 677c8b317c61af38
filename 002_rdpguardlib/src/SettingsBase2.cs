/*
 * Base for settings groups: every field of the derived object that holds a Setting is found by
 * reflection, read from a file in a per-user or machine-wide application data folder, and written
 * back by Save. Loading runs LoadFrom, GetFolder, TryLoad, LoadFile, CipherDispatcher.Decrypt and
 * ApplyXml, which hands each Setting the element with its name. One static lock shared by all
 * instances serializes loads and saves.
 */
using System;
using System.IO;
using System.Security;
using System.Reflection;
using System.Linq;
using System.Threading;

[DefaultMember("Item")]
internal abstract class SettingsBase2
{
	/// <summary>
	/// Key passed with every decrypt in LoadFile.
	/// </summary>
	private static readonly string cipherKey = StringTable.bj(55663);

	private string folderPath;

	public string Title;

	private string settingsFile;

	private static readonly object syncRoot = new object();

	/// <summary>
	/// Scope 0 means the user's ApplicationData folder and 1 the CommonApplicationData folder; any
	/// other value throws NotSupportedException. The subfolder is created when it is missing.
	/// </summary>
	private static string GetFolder(int scope)
	{
		var text = string.Empty;
		if (0 == scope)
		{
			text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringTable.bj(57824).Replace(StringTable.bj(57833), string.Empty));
		}
		else if (1 == scope)
		{
			text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), StringTable.bj(57824).Replace(StringTable.bj(57833), string.Empty));
		}
		if (string.IsNullOrEmpty(text))
		{
			throw new NotSupportedException(StringTable.bj(61007));
		}
		if (!Directory.Exists(text))
		{
			Directory.CreateDirectory(text);
		}
		return text;
	}

	public string FolderPath
	{
		get
		{
			return folderPath;
		}
		protected set
		{
			folderPath = value;
		}
	}

	private string SettingsFile
	{
		get
		{
			return settingsFile;
		}
	}

	protected void LoadFrom(int scope, string name)
	{
		try
		{
			FolderPath = GetFolder(scope);
			TryLoad(name);
		}
		catch (Exception A_)
		{
			ErrorLogger.a(A_);
			if (1 == scope)
			{
				throw;
			}
		}
	}

	private bool TryLoad(string name)
	{
		// The first name is decrypted in mode 4 and the fallback name in mode 3; || stops at the
		// first file that exists, and false means neither exists.
		return  (LoadFile(Path.Combine(FolderPath, name + StringTable.bj(61147)), 4) || LoadFile(Path.Combine(FolderPath, name + StringTable.bj(54637)), 4 - 1));
	}

	public void ApplyXml(string xml)
	{
		var xmlElement = SafeXmlDocument.FromXml(xml).DocumentRoot;
		// The title comes from an attribute on the root element.
		Title = xmlElement.GetAttribute(StringTable.bj(54689));
		EnumerableExtensions.ForEach(Items, delegate(Setting A_)
		{
			// An item with no matching element gets a null node, which resets it to its default.
			A_.Load(xmlElement[A_.Name]);
		});
	}

	public string ToXml()
	{
		// The title attribute is escaped and written only when it is set.
		var text = (!string.IsNullOrEmpty(Title)) ? (StringTable.bj(54029) + SecurityElement.Escape(Title) + StringTable.bj(55667)) : StringTable.bj(55678);
		return text + string.Join(null, Items.Select((Setting a) => a.ToXml()).ToArray()) + StringTable.bj(55652);
	}

	public virtual void Save()
	{
		var obj = syncRoot;
		var flag = false;
		try
		{
			// The ref flag lets finally release the lock only if Enter actually took it.
			Monitor.Enter(obj, ref flag);
			AtomicFileWriter.WriteAllTextAtomic(SettingsFile, ToXml());
		}
		finally
		{
			if (flag)
			{
				Monitor.Exit(obj);
			}
		}
	}

	private bool LoadFile(string path, int? mode)
	{
		var obj = syncRoot;
		var flag = false;
		try
		{
			Monitor.Enter(obj, ref flag);
			if (File.Exists(path))
			{
				var text = File.ReadAllText(path);
				// A null mode would read plain text, but both callers pass a mode. A file that
				// exists but fails to decrypt or parse throws here, so the fallback file is not
				// tried.
				ApplyXml(mode.HasValue ? CipherDispatcher.Decrypt(text, cipherKey, mode.Value) : text);
			}
		}
		finally
		{
			if (flag)
			{
				Monitor.Exit(obj);
			}
		}
		// Existence is checked again after the lock is released.
		return File.Exists(path);
	}

	private object GetFieldValue(FieldInfo field)
	{
		return field.GetValue(this);
	}

	protected Setting[] Items
	{
		get
		{
			// Reads every public and non-public instance field of the runtime type and keeps those
			// whose current value is a Setting; null fields drop out because null fails the is
			// test.
			return (from object b in GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).Select(new Func<FieldInfo, object>(GetFieldValue))
				where b is Setting
				select b).Cast<Setting>().ToArray();
		}
	}
}

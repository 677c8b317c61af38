using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

/// <summary>
/// Получение событий RDP из локального лога
/// </summary>
sealed class ConfigLoader : ConfigWorkerBase
{
	/// <summary>
	/// Имя источника для сообщений об ошибках
	/// </summary>
	static readonly string SourceName = StringTable.bj(61513);

	#region Description
	/// <summary>
	/// Short name of the check
	/// </summary>
	protected override string Title { get { return StringTable.bj(1381); } }
	#endregion // Description
	
	#region Method
	/// <summary>
	/// Конструктор класса ConfigLoader
	/// </summary>
	/// <param name="entry"></param>
	internal ConfigLoader(ScanSettings entry) : base(entry)
	{
		// LogPath runs its checks and throws while the object is being built, so a missing log
		// file stops this worker from being created at all.
		bdi = new TailReader(LogPath, -1);
	}

	/// <summary>
	/// Путь к локальному лог файлу
	/// </summary>
	string LogPath
	{
		get
		{
			// With default hosts, the log path comes from the settings file; otherwise the first
			// configured host is used as a file path, and an empty host list throws.
			string path = Host.UseDefaultHosts ? ParseSettings(SettingsPath) : Host.Hosts.First();
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
				throw new Exception(Title + StringTable.bj(1414) + SourceName);

			Logger.m(Title + StringTable.bj(1466) + path);
			return path;
		}
	}

	/// <summary>
	/// Путь к файлу настроек
	/// </summary>
	string SettingsPath
	{
		get
		{
			// If ReportEnabled is set, the settings file is found by search; otherwise AccountName
			// is taken as its path.
			string path = Host.ReportEnabled ? FindSettingsFile() : Host.AccountName;
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
				throw new Exception(Title + StringTable.bj(1490) + SourceName);

			Logger.m(Title + StringTable.bj(1521) + path);
			return path;
		}
	}

	/// <summary>
	/// Ищем файл настроек
	/// </summary>
	/// <returns>Путь к файлу</returns>
	static string FindSettingsFile()
	{
		string path = FindFile(StringTable.bj(648));
		if (!string.IsNullOrEmpty(path))
			return path;

		// The second file name is tried only when the first one is not found anywhere.
		return FindFile(StringTable.bj(720));
	}

	/// <summary>
	/// Ищем файл по заданному имени в общих данных приложений
	/// </summary>
	/// <param name="name">имя файла</param>
	/// <returns>Путь к файлу</returns>
	static string FindFile(string name)
	{
		string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
			StringTable.bj(4064));
		if (!Directory.Exists(folder))
			return null;

		// The search covers every subfolder. Two or more matches throw instead of picking one, so
		// an unclear location fails instead of reading the wrong file.
		string[] allFolders = Directory.GetFiles(folder, name, SearchOption.AllDirectories);
		if (allFolders == null || allFolders.Length == 0)
			return null;

		if (allFolders.Length > 1)
			throw new Exception(StringTable.bj(3076));

		return allFolders[0];
	}

	/// <summary>
	/// Возвращает полный путь к лог файлу на основе файла настроек
	/// </summary>
	/// <param name="path">Путь к файлу настроек</param>
	static string ParseSettings(string path)
	{
		string[] lines = File.ReadAllLines(path);
		string line;
		string RunMode = null, ServerHost = null, ServerToken_Path = null;
		Dictionary<string, string> settings = new Dictionary<string, string>();
		for (int i = 0; i < lines.Length; i++)
		{
			line = lines[i];
			if (!string.IsNullOrEmpty(line))
			{
				if (!line.StartsWith(StringTable.bj(3296)))
				{
					// Only the text between the first and second '=' becomes the value, so a value
					// that itself contains '=' is cut short. With duplicate keys, the first one
					// wins.
					string[] parts = line.Split('=');
					if (parts != null && parts.Length >= 1)
					{

						string key = parts[0].Trim();
						string value = parts.Length > 1 ? parts[1].Trim().Trim('\"') : string.Empty;

						if (!settings.ContainsKey(key))
							settings.Add(key, value);
					}
				}
			}
		}

		if (settings.ContainsKey(StringTable.bj(63412)))
		{
			if (!settings[StringTable.bj(63412)].Contains(StringTable.bj(63466)))
				throw new Exception(StringTable.bj(62487));
		}
		else
			Logger.j(StringTable.bj(62584));

		if (settings.ContainsKey(StringTable.bj(62663)))
		{
			// An empty run mode is allowed; only a non-empty value outside the two accepted modes
			// throws.
			RunMode = settings[StringTable.bj(62663)].ToUpperInvariant();
			if (!string.IsNullOrEmpty(RunMode))
			{
				if (StringTable.bj(62667) != RunMode && StringTable.bj(62709) != RunMode)
					throw new Exception(StringTable.bj(62704));
			}
		}
		else
			Logger.j(StringTable.bj(62775));

		if (settings.ContainsKey(StringTable.bj(62855)))
		{
			ServerHost = settings[StringTable.bj(62855)];
			if (string.IsNullOrEmpty(ServerHost))
				throw new Exception(StringTable.bj(62896) + SourceName);
			// A drive letter in the second character, or one of the two prefixes, means an
			// absolute path that is returned as is. A one-character value throws
			// IndexOutOfRangeException here.
			if (':' == ServerHost[1] ||
				ServerHost.StartsWith(StringTable.bj(61965)) ||
				ServerHost.StartsWith(StringTable.bj(61967)))
				return ServerHost;

			if (settings.ContainsKey(StringTable.bj(61961)))
			{
				ServerToken_Path = settings[StringTable.bj(61961)];
				if (string.IsNullOrEmpty(ServerToken_Path))
					throw new Exception(StringTable.bj(62001) + SourceName);

				// A relative host name is combined with the token path, for example folder
				// "C:\logs" and "rdp.log" give "C:\logs\rdp.log".
				return Path.Combine(ServerToken_Path, ServerHost);
			}
			else
				throw new Exception(StringTable.bj(62085) + SourceName);
		}
		else
			throw new Exception(StringTable.bj(62191) + SourceName);
	}

	/// <summary>
	/// Основной цикл
	/// </summary>
	protected override void Execute()
	{
		for (; ; )
		{
			c(bp, ReadAlerts());
			Thread.Sleep(1000);
		}
	}

	/// <summary>
	/// Функция сбора данных из лога RDP
	/// </summary>
	/// <returns>Массив DTO сообщения</returns>
	Alert[] ReadAlerts()
	{
		var alerts = new List<Alert>();
		try
		{
			// Read errors are logged and an empty array is still passed on, so the loop keeps
			// running.
			string[] lines = bdi.ReadNewLines();
			for (int index = 0; index < lines.Length; ++index)
			{
				// получаем строку лога
				string line = lines[index];
				Match match;
				if (TryMatch(line, out match))
					alerts.AddRange(BuildEntries(match));
			}
		}
		catch (Exception ex) { Logger.j(string.Format(StringTable.bj(61490), ex)); }

		return alerts.ToArray();
	}
	#endregion //Method
}

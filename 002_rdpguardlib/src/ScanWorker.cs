using System;
using System.Linq;
using System.Threading;

/// <summary>
/// Получение событий RDP путем анализа строк
/// </summary>
sealed partial class ScanWorker : WorkerBase
{
	/// <summary>
	/// Префиксы стандартного запроса
	/// </summary>
	static readonly string[] StandardPrefixes = new string[] { StringTable.bj(61109), StringTable.bj(61128) };

	/// <summary>
	/// Признаки запроса списка пользователей
	/// </summary>
	static readonly string[] UserListTokens = new string[] { StringTable.bj(61306), StringTable.bj(61328), StringTable.bj(61314) };

	/// <summary>
	/// Признаки, исключающие запрос списка пользователей
	/// </summary>
	static readonly string[] ExcludedTokens = new string[] { StringTable.bj(61161) };

	/// <summary>
	/// Пары признаков сообщения с адресом подключения
	/// </summary>
	static readonly Tuple<string, string>[] MessageMarkers = new Tuple<string, string>[]
	{
		new Tuple<string, string>(StringTable.bj(60416), StringTable.bj(60425)),
		new Tuple<string, string>(StringTable.bj(60464), StringTable.bj(60425))
	};

	/// <summary>
	/// Префикс строки с событиями сеанса
	/// </summary>
	static readonly string SessionPrefix = StringTable.bj(61349);

	/// <summary>
	/// Префикс строки с учетной записью сеанса
	/// </summary>
	static readonly string SessionUserPrefix = StringTable.bj(61241);

	#region Описание
	/// <summary>
	/// Краткое имя проверки
	/// </summary>
	protected override string Title { get { return StringTable.bj(59274); } }

	/// <summary>
	/// Описание проверки
	/// </summary>
	protected override string Description
	{
		get
		{
			return
				Title +
				StringTable.bj(59309) + bda.RootPath + StringTable.bj(58322);
		}
	}
	#endregion // Описание

	#region Подключение и запуск
	/// <summary>
	/// Конструктор класса ScanWorker
	/// </summary>
	/// <param name="entry">Конфигурация приложения</param>
	internal ScanWorker(SettingsBase entry) : base(entry)
	{
		ConfigReader reader = new ConfigReader(entry.Hosts[0]);
		reader.IncludePatterns = new string[] { StringTable.bj(58332) };
		bda = reader;
	}

	/// <summary>
	/// Основной цикл
	/// </summary>
	protected override void Execute()
	{
		RecordReader[] records = null;

		try
		{
			for (; ; )
			{
				// запускаем цикл проверок раз в секунду
				Thread.Sleep(1000);

				// Each pass reloads the whole set of records from the reader, so one bad record
				// never stops the loop; its failure is logged and the next record is tried.
				records = bda.LoadItems();
				for (int index = 0; index < records.Length; ++index)
				{
					RecordReader record = records[index];
					try
					{
						// The alert starts with the record's address and location; only the
						// session-user branch overwrites the location with the account name.
						Alert alert = new Alert
						{
							ala = record.Address, j = record.Location
						};

						// последовательно вызываем функции проверок
						if (IsStandardRequest(record))
							b(bcv, alert);
						else if (IsUserListRequest(record))
							b(bcw, alert);
						else
						{
							string address;
							// A message that matches the markers is reported even when no address
							// is found, and then carries the Alert.akz default instead.
							if (TryGetMessageAddress(record, out address))
								a(bcx, record.Address, address, "", null);
							else if (IsSessionEvent(record))
								b(bcy, alert);
							else if (TryGetSessionUser(record, ref alert))
								b(bcz, alert);
						}
					}
					catch (Exception ex)
					{
						Logger.j(string.Format(StringTable.bj(58328), Title, ex, record));
					}
				}
			}
		}
		catch (Exception ex)
		{
			// Any failure outside a single record, including in LoadItems, ends the loop for good
			// after it is reported.
			Diagnostics2.cd_.a(ex, null);
		}
	}
	#endregion //Подключение и запуск

	#region Матчинг
	/// <summary>
	/// Проверка на стандартный запрос
	/// </summary>
	/// <param name="record">DTO сообщение</param>
	/// <returns>true - если это стандарный запрос</returns>
	bool IsStandardRequest(RecordReader record)
	{
		// Owner is lowercased before matching, so the prefixes must be stored in lowercase to ever
		// match. A null Owner throws, and the per-record handler catches it.
		return StandardPrefixes.Any
			(prefix => record.Owner.ToLowerInvariant().StartsWith(prefix));
	}

	/// <summary>
	/// Проверка на запрос списка пользователей
	/// </summary>
	/// <param name="record">DTO сообщение</param>
	/// <returns>true - если это запрос списка пользователей</returns>
	bool IsUserListRequest(RecordReader record)
	{
		// A record counts only when it holds at least one list token and none of the excluded
		// tokens.
		return UserListTokens.Any
			(token => record.Owner.ToLowerInvariant().Contains(token)) &&
			!ExcludedTokens.Any
			(token => record.Owner.ToLowerInvariant().Contains(token));
	}

	/// <summary>
	/// Проверка на сообщения с текстом.
	/// Текст содержит в себе адрес, с которого было выполнено подключение
	/// </summary>
	/// <param name="record">DTO сообщение</param>
	/// <param name="address">найденный адрес</param>
	/// <returns>true - если это сообщение с текстом</returns>
	bool TryGetMessageAddress(RecordReader record, out string address)
	{
		address = Alert.akz;
		bool found = MessageMarkers.Any(marker =>
			record.Owner.ToLowerInvariant().Contains(marker.Item1) &&
			record.Owner.ToLowerInvariant().Contains(marker.Item2));
		if (!found)
			return false;

		string value;
		if (TryFindAddress(record, out value))
			address = value;

		return found;
	}

	/// <summary>
	/// Поиск ип в текстовом сообщении
	/// </summary>
	/// <param name="record">DTO сообщение</param>
	/// <param name="address">что нашли</param>
	/// <returns>true - если найден ип</returns>
	bool TryFindAddress(RecordReader record, out string address)
	{
		// A field value is preferred; only when it is missing or rejected is the second word of
		// the summary used.
		if (record.TryGetField(Category3.g, out address) && IsAddress(address))
			return true;

		string summary = record.Summary;
		string[] parts = summary == null
			? null
			: StringExtensions.SplitWords(summary.Replace(StringTable.bj(60971), StringTable.bj(61018)));
		// Parts must have at least two words; with only one word, the address keeps whatever the
		// field lookup left in it.
		if (!EnumerableExtensions.IsNullOrEmpty(parts) && parts.Length > 1)
			address = parts[1];

		return IsAddress(address);
	}

	/// <summary>
	/// Проверка на ип
	/// </summary>
	/// <param name="value">строка с ип</param>
	/// <returns>true - если это ип</returns>
	bool IsAddress(string value)
	{
		// Anything non-empty that is not the one rejected value passes; no address format is
		// checked.
		return
			!string.IsNullOrEmpty(value) &&
			value != StringTable.bj(60996);
	}

	/// <summary>
	/// Проверка сообщения на отлов событий сеанса
	/// </summary>
	/// <param name="record">DTO сообщение</param>
	/// <returns>true - если это строка с событиями сеанса</returns>
	bool IsSessionEvent(RecordReader record)
	{
		return
			record.Owner.ToLowerInvariant().StartsWith(SessionPrefix);
	}

	/// <summary>
	/// Проверка сообщения на отлов событий сеанса
	/// </summary>
	/// <param name="record">DTO сообщение</param>
	/// <param name="alert">DTO сообщение заполнится учетной записью подключенного пользователя</param>
	/// <returns>true - если это строка с событиями сеанса</returns>
	bool TryGetSessionUser(RecordReader record, ref Alert alert)
	{
		if (!record.Owner.ToLowerInvariant().StartsWith(SessionUserPrefix))
			return false;

		// The summary prefix is compared in uppercase, so the stored prefix must be uppercase. The
		// substring keeps the original casing of the account name.
		if (!record.Summary.ToUpperInvariant().StartsWith(StringTable.bj(60998)))
			return false;

		alert.j = record.Summary.Substring(StringTable.bj(60998).Length);
		return true;
	}
	#endregion //Матчинг
}

/*
 * Matches successful logon events from the security log with connection events from a second
 * watcher to recover the client address of each logon, then reports it as a login attempt.
 * OnSecurityRecordWritten queues logons without an address in _CountList.
 * OnConnectionRecordWritten groups connection events by port in _IgnoreAccounts. The ProcessQueue
 * thread shares both collections, and each is guarded by locking the collection itself.
 * ProcessQueue matches queued logons by timestamp; when the queue is idle, it reports unmatched
 * id-140 groups after three seconds and purges groups older than two minutes. HandleLoginSuccess
 * uses m_AddressLookup, which only Subscribe creates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Threading;



internal partial class EventLogLoginSuccess : WorkerBase
{
	protected override string DisplayName => Root.Name + StringTable.Get(19434);
	#region Constructors / Destructors



	// =========================================================================================================
	// Constructor - EventLogLoginSuccess            General Constructor
	// =========================================================================================================
	public EventLogLoginSuccess(Context root) : base(root)
	{
		// _CountList queues logon events awaiting an address, _IgnoreAccounts maps a port string
		// to the connection events seen on it, and _TickLastEventLog starts the two-minute purge
		// timer.
		_CountList			= new Queue<EventRecordItem>();
		_IgnoreAccounts		= new Dictionary<string, List<EventRecordItem>>();
		_TickLastEventLog	= DateTime.Now;

		// The as-cast requires root to be a DefaultPluginRoot; any other Context yields null and
		// this line throws.
		m_ListService		= new ListService((root as DefaultPluginRoot).ListProviders);
	}



	#endregion Constructors / Destructors

	#region Hook Methods


	// =========================================================================================================
	// Method - Subscribe (WorkerBase override)
	// =========================================================================================================
	protected override void Subscribe()
	{
		base.Subscribe();

		// Logon events come from the shared security-log watcher, connection events from a new
		// ConnectionLogWatcher started on the next line.
		SecurityLogWatcher.Instance.RecordWritten += OnSecurityRecordWritten;

		new ConnectionLogWatcher { RecordWritten = OnConnectionRecordWritten }.Start();

		// The lookup is always created because HandleLoginSuccess calls TryFind on it, but it is
		// started only when LookupEnabled is set.
		m_AddressLookup = AddressLookup.Create(Root as DefaultPluginRoot);

		if ((Root as DefaultPluginRoot).LookupEnabled)
			m_AddressLookup.Start();
	}


	#endregion Hook Methods

	#region Methods



	// =========================================================================================================
	// Method - ProcessQueue (WorkerBase override)
	// =========================================================================================================
	/// <summary>
	/// Processes queued logon events, reports expired connections and purges stale ones
	/// </summary>
	protected override void ProcessQueue()
	{
		Logger.Info(DisplayName + StringTable.Get(19445));
		// The loop never exits; each pass handles at most one queued logon, so the expiry and
		// purge steps run only once the queue is empty, followed by a two-second pause.
		while (true)
		{
			try
			{
				bool dequeued = false;
				EventRecordItem next = default(EventRecordItem);
				// Only the dequeue is done under the lock, so the event handlers can keep
				// enqueuing while matching, which may sleep, runs outside it.
				lock (_CountList)
				{
					if (_CountList.Count > 0)
					{
						next = _CountList.Dequeue();
						dequeued = true;
					}
				}
				if (dequeued)
				{
					HandleLoginSuccess(next);
				}
				else
				{
					ReportExpiredConnections();
					PurgeStaleConnections();
					Thread.Sleep(2000);
				}
			}
			catch (Exception e)
			{
				// Any exception goes to the default handler and the loop resumes after one second,
				// so one failing event does not stop the worker.
				ExceptionHandler.Default.Handle(e);
				Thread.Sleep(1000);
			}
		}
	}



	// =========================================================================================================
	// Method - HandleLoginSuccess
	// =========================================================================================================
	/// <summary>
	/// Looks up the client address of a single queued logon event and reports it
	/// </summary>
	private void HandleLoginSuccess(EventRecordItem success)
	{
		LookupResult address;

		// The address lookup is tried first; matching against collected connection events starts
		// only if it finds nothing for the logon time.
		if (m_AddressLookup.TryFind(success.generatedDateTime, out address))
		{
			ReportAttempt(LoginAttemptAction, address, success.username, success.domain, null);
			return;
		}

		// Up to five attempts, sleeping 100, 200, 300, 400 and 500 ms after each miss (1.5 s in
		// all) so the connection watcher can deliver the matching event; if every attempt misses,
		// the logon is dropped without a report.
		for (int i = 1; i <= 5; i++)
		{
			if (IsDuplicatedSuccess(success, out address))
			{
				ReportAttempt(LoginAttemptAction, address, success.username, success.domain, null);
				return;
			}

			Thread.Sleep(i * 100);
		}
	}



	// =========================================================================================================
	// Method - IsDuplicatedSuccess
	// =========================================================================================================
	/// <summary>
	/// Matches a logon event against the collected connection events by time and takes the matching group
	/// </summary>
	/// <returns></returns>
	private bool IsDuplicatedSuccess(EventRecordItem success, out LookupResult address)
	{
		address = null;

		try
		{
			string matchedKey = null;

			lock (_IgnoreAccounts)
			{
				// Each port group is scanned for any event within 500 ms of the logon in either
				// direction, because of Duration(); a logon 300 ms after a connection event
				// matches it, one 600 ms after does not.
				foreach (string key in _IgnoreAccounts.Keys)
				{
					LookupResult candidate = LookupResult.NoResult;
					bool matched = false;

					foreach (EventRecordItem ignoreThis in _IgnoreAccounts[key])
					{
						// candidate keeps the last found address among the group's events up to
						// and including the matching one, so an address carried by an earlier
						// event on the same port is used.
						if (ignoreThis.address.IsFound)
							candidate = ignoreThis.address;

						TimeSpan span = success.generatedDateTime - ignoreThis.generatedDateTime;
						if (span.Duration().TotalMilliseconds < 500.0)
						{
							matched = true;
							break;
						}
					}

					if (matched)
					{
						matchedKey = key;
						address = candidate;
						break;
					}
				}

				// The matched group is removed even when it holds no found address; the method
				// then returns false and the caller retries against the remaining groups.
				if (!string.IsNullOrEmpty(matchedKey))
					_IgnoreAccounts.Remove(matchedKey);
			}
		}
		catch (Exception e)
		{
			Logger.Error(string.Format(StringTable.Get(19340), DisplayName, e));
		}

		// True only for a found address; an exception is logged and otherwise treated like a miss.
		return address != null && address.IsFound;
	}



	// =========================================================================================================
	// Method - ReportExpiredConnections
	// =========================================================================================================
	/// <summary>
	/// Reports every connection event that was not matched in time
	/// </summary>
	private void ReportExpiredConnections()
	{
		// Takes and reports expired groups one per call until NoResult comes back; they carry an
		// address but no user name or domain, hence the empty strings.
		while (true)
		{
			LookupResult address = TakeExpiredConnection();

			if (!address.IsFound)
				break;

			ReportAttempt(LoginAttemptAction, address, "", "", null);
		}
	}



	// =========================================================================================================
	// Method - TakeExpiredConnection
	// =========================================================================================================
	/// <summary>
	/// Takes the first group holding a connection event 140 that is at least three seconds old
	/// </summary>
	/// <returns></returns>
	private LookupResult TakeExpiredConnection()
	{
		LookupResult address = LookupResult.NoResult;

		try
		{
			string expiredKey = null;

			lock (_IgnoreAccounts)
			{
				foreach (string key in _IgnoreAccounts.Keys)
				{
					foreach (EventRecordItem connection in _IgnoreAccounts[key])
					{
						// Only events with id 140 make a group expire; a group without one waits
						// for a logon match or the two-minute purge.
						if (connection.eventId != 140)
							continue;

						TimeSpan age = (DateTime.Now - connection.generatedDateTime).Duration();
						// An id-140 event stamped 3.2 s ago is taken now, one stamped 2.9 s ago
						// waits for a later idle pass.
						if (age.TotalSeconds >= 3.0)
						{
							expiredKey = key;
							address = connection.address;
							break;
						}
					}

					// The scan stops once an expired event with a found address is taken; an
					// expired event without one does not end the outer scan.
					if (address.IsFound)
						break;
				}

				if (!string.IsNullOrEmpty(expiredKey))
					_IgnoreAccounts.Remove(expiredKey);
			}
		}
		catch (Exception e)
		{
			Logger.Error(string.Format(StringTable.Get(19365), DisplayName, e));
		}

		return address;
	}



	// =========================================================================================================
	// Method - PurgeStaleConnections
	// =========================================================================================================
	/// <summary>
	/// Every two minutes removes the groups holding connection events older than two minutes
	/// </summary>
	private void PurgeStaleConnections()
	{
		try
		{
			// The purge body runs at most once every two minutes, timed from _TickLastEventLog,
			// which is set at construction and reset after each purge.
			TimeSpan elapsed = (DateTime.Now - _TickLastEventLog).Duration();

			if (elapsed.TotalMinutes > 2.0)
			{
				lock (_IgnoreAccounts)
				{
					List<string> staleKeys = new List<string>();

					foreach (string key in _IgnoreAccounts.Keys)
					{
						foreach (EventRecordItem connection in _IgnoreAccounts[key])
						{
							TimeSpan age = (DateTime.Now - connection.generatedDateTime).Duration();
							// A whole port group goes once any of its events is two minutes old; a
							// key may be added more than once, and removing it again just returns
							// false.
							if (age.TotalMinutes >= 2.0)
								staleKeys.Add(key);
						}
					}

					if (staleKeys.Count > 0)
					{
						foreach (string key in staleKeys)
							_IgnoreAccounts.Remove(key);
					}

					_TickLastEventLog = DateTime.Now;
				}
			}
		}
		catch (Exception e)
		{
			Logger.Error(string.Format(StringTable.Get(19022), DisplayName, e));
		}
	}



	// =========================================================================================================
	// Method - OnSecurityRecordWritten
	// =========================================================================================================
	/// <summary>
	/// Queues a logon event that carries no client address, unless its account is ignored
	/// </summary>
	private void OnSecurityRecordWritten(object sender, EventRecordWrittenEventArgs e)
	{
		EventRecordItem item = new EventRecordItem(e.EventRecord);

		// Only successful logons lacking an address are queued; a logon that already carries one
		// is not handled here.
		if (!item.success || item.address.IsFound)
			return;

		// Accounts on the ignore list are logged by their description and never reach the queue.
		if (m_ListService.IsIgnored(item.accountName))
		{
			Logger.Info(string.Format(StringTable.Get(19049), item.accountDescription));
			return;
		}

		lock (_CountList)
		{
			_CountList.Enqueue(item);
		}
	}



	// =========================================================================================================
	// Method - OnConnectionRecordWritten
	// =========================================================================================================
	/// <summary>
	/// Collects a connection event, grouped by its port
	/// </summary>
	private void OnConnectionRecordWritten(object sender, EventRecordWrittenEventArgs e)
	{
		// A null event or record is skipped, as is any event without a port, since the port is the
		// grouping key.
		if (e == null || e.EventRecord == null)
			return;

		EventRecordItem item = new EventRecordItem(e.EventRecord);
		string port = item.port;

		if (string.IsNullOrEmpty(port))
			return;

		lock (_IgnoreAccounts)
		{
			if (!_IgnoreAccounts.ContainsKey(port))
				_IgnoreAccounts.Add(port, new List<EventRecordItem>());

			// Events on one port accumulate in a single list until that group is matched, expired
			// or purged.
			_IgnoreAccounts[port].Add(item);
		}
	}



	#endregion Methods

}

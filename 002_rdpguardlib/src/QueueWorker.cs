using System;
using System.Linq;
using System.Text;

internal partial class QueueWorker : WorkerBase
{
	#region Properties

	protected override string DisplayName
	{
		get { return StringTable.Get(8888); }
	}

	protected override string Description
	{
		get { return DisplayName + StringTable.Get(9034) + _analyzerOptions.Path + StringTable.Get(9053); }
	}

	#endregion

	internal QueueWorker(ServiceHost pluginApi)
		: base(pluginApi)
	{
		_listPropertyNames = new[] { StringTable.Get(9055), StringTable.Get(9078), StringTable.Get(8988), StringTable.Get(9023) };

		var analyzerOptions = new ItemSource(pluginApi.Options[0]);
		analyzerOptions.StatusCodeEntries = new[] { StringTable.Get(9183) };

		_analyzerOptions = analyzerOptions;
	}

	protected override void RunLoop()
	{
		try
		{
			while (true)
			{
				Dispatcher.ForEach<QueueItem>(_analyzerOptions.Track(), ProcessRecord);

				System.Threading.Thread.Sleep(1000);
			}
		}
		catch (Exception e)
		{
			Log.Instance.Exception(e);
		}
	}

	private void ProcessRecord(QueueItem logRecord)
	{
		try
		{
			var verbosityLevel = logRecord.Level;

			switch (verbosityLevel)
			{
				#region INFO

				case Severity.Info:
					{
						ProcessInfoMessage(logRecord);
						break;
					}

				#endregion

				#region VERBOSE

				case Severity.Verbose:
					{
						ProcessVerboseMessage(logRecord);
						break;
					}

				#endregion
			}
		}
		catch
		{
			ErrorLog.Write(string.Format(StringTable.Get(9189), DisplayName, logRecord));
		}
	}

	private void ProcessVerboseMessage(QueueItem eventRecord)
	{
		try
		{
			string userName = null;

			switch (eventRecord.Subtype)
			{
				case ItemKind.Smtp:
					{
						ParseSmtpUser(eventRecord, out userName);
						break;
					}

				case ItemKind.Pop3:
					{
						ParsePop3User(eventRecord.Message, out userName);
						break;
					}

				case ItemKind.Imap:
					{
						ParseImapUser(eventRecord.Message, out userName);
						break;
					}
			}

			if (!string.IsNullOrEmpty(userName))
			{
				SetSessionUser(eventRecord.SessionId, userName);
			}
		}
		catch (Exception e)
		{
			ErrorLog.Write(string.Format(StringTable.Get(9208), DisplayName, eventRecord, e));
		}
	}

	private void ProcessInfoMessage(QueueItem eventRecord)
	{
		var entry = new ParsedEntry { Address = eventRecord.Address, UserName = GetSessionUser(eventRecord.SessionId) };

		if (IsSmtpAuthFailure(eventRecord))
		{
			EnqueueEvent(SmtpAuthFailed, entry);
		}

		if (IsSmtpCommandFailure(eventRecord))
		{
			EnqueueEvent(SmtpCommandFailed, entry);
		}

		if (IsSmtpSessionFailure(eventRecord))
		{
			EnqueueEvent(SmtpSessionFailed, entry);
		}

		if (IsPop3Failure(eventRecord))
		{
			EnqueueEvent(Pop3Failed, entry);
		}

		if (IsImapFailure(eventRecord))
		{
			EnqueueEvent(ImapFailed, entry);
		}
	}

	private void ParseSmtpUser(QueueItem eventRecord, out string userName)
	{
		userName = null;

		var parts = eventRecord.Message.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

		if (parts.Length > 3 && StringTable.Get(9135) == parts[1].ToUpperInvariant() && StringTable.Get(9140) == parts[2].ToUpperInvariant())
		{
			var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(parts[3])).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);

			if (credentials.Length != 0)
			{
				userName = credentials[0];
			}

			return;
		}

		if (parts.Length > 2 && StringTable.Get(9138) == parts[1].ToUpperInvariant() && parts[2].ToUpperInvariant().StartsWith(StringTable.Get(9151)))
		{
			ResetSession(eventRecord.SessionId);
			userName = parts.Length > 3 ? parts[3] : parts[2].Substring(StringTable.Get(9151).Length);
			userName = userName.Trim('<', '>');
			return;
		}

		if (parts.Length > 1)
		{
			if (StringTable.Get(9135) == parts[1].ToUpperInvariant())
			{
				ResetSession(eventRecord.SessionId);
				return;
			}

			if (IsAwaitingUser(eventRecord.SessionId))
			{
				try
				{
					userName = parts.Length > 2 ? parts[1] : Encoding.UTF8.GetString(Convert.FromBase64String(parts[1]));
				}
				catch (FormatException)
				{
					userName = ParsedEntry.UnknownUserName;
				}
			}
		}
	}

	private void ParsePop3User(string message, out string userName)
	{
		userName = null;

		var parts = message.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

		if (parts.Length > 2 && StringTable.Get(9147) == parts[1].ToUpperInvariant())
		{
			userName = parts[2].Trim('"');
		}
	}

	private void ParseImapUser(string message, out string userName)
	{
		userName = null;

		var parts = message.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

		if (parts.Length > 4 && StringTable.Get(8256) == parts[2].ToUpperInvariant())
		{
			userName = parts[3].Trim('"');
		}
	}

	private bool IsSmtpAuthFailure(QueueItem eventRecord)
	{
		return ItemKind.Smtp == eventRecord.Subtype &&
			   eventRecord.Message.ToUpperInvariant().StartsWith(StringTable.Get(8270));
	}

	private bool IsSmtpCommandFailure(QueueItem eventRecord)
	{
		return ItemKind.Smtp == eventRecord.Subtype &&
			   _listPropertyNames.Any(prefix => eventRecord.Message.ToUpperInvariant().StartsWith(prefix));
	}

	private bool IsSmtpSessionFailure(QueueItem eventRecord)
	{
		return ItemKind.Smtp == eventRecord.Subtype &&
			   eventRecord.Message.ToUpperInvariant().StartsWith(StringTable.Get(8302));
	}

	private bool IsPop3Failure(QueueItem eventRecord)
	{
		return ItemKind.Pop3 == eventRecord.Subtype &&
			   eventRecord.Message.ToUpperInvariant().StartsWith(StringTable.Get(8208));
	}

	private bool IsImapFailure(QueueItem eventRecord)
	{
		return ItemKind.Imap == eventRecord.Subtype &&
			   eventRecord.Message.ToUpperInvariant().Contains(StringTable.Get(8249));
	}
}

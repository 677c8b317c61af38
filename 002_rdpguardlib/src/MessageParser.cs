using System;

internal partial class MessageParser : WorkerBase
{
	#region Properties

	protected override string DisplayName
	{
		get { return StringTable.Get(8543); }
	}

	protected override string Description
	{
		get { return DisplayName + StringTable.Get(8554) + _lineSource.FilePath + StringTable.Get(8573); }
	}

	#endregion

	internal MessageParser(SettingsBase pluginApi)
		: base(pluginApi)
	{
		_primaryMarkers = new[] { StringTable.Get(8575), StringTable.Get(8454) };
		_secondaryMarkers = new[] { StringTable.Get(8468), StringTable.Get(8491) };
		_lineSource = new TailReader(pluginApi.Hosts[0]);
	}

	protected override void Run()
	{
		while (true)
		{
			System.Threading.Thread.Sleep(1000);

			var lines = _lineSource.ReadNewLines();

			for (var index = 0; index < lines.Length; index++)
			{
				var line = lines[index];

				try
				{
					Alert entry;

					if (TryParseAfter(line, StringTable.Get(8508), out entry))
					{
						EnqueueEvent(LoginRejected, entry);
					}
					else if (TryParseAfter(line, StringTable.Get(8651), out entry))
					{
						EnqueueEvent(UnknownUser, entry);
					}
					else if (TryParseAfter(line, StringTable.Get(8675), out entry))
					{
						EnqueueEvent(AccessDenied, entry);
					}
					else if (TryParseAfter(line, StringTable.Get(8579), out entry))
					{
						EnqueueEvent(WrongPassword, entry);
					}
					else if (TryParseCommonA(line, out entry))
					{
						EnqueueEvent(LoginFailed, entry);
					}
					else if (TryParseCommonB(line, out entry))
					{
						EnqueueEvent(AccountDisabled, entry);
					}
					else if (TryParseCommonC(line, out entry))
					{
						EnqueueEvent(WrongPassword, entry);
					}
					else if (TryParseCommonE(line, out entry))
					{
						EnqueueEvent(LoginRejected, entry);
					}
					else if (TryParseCommonD(line, out entry))
					{
						EnqueueEvent(UnknownUser, entry);
					}
					else if (TryParseAddressPair(line, out entry))
					{
						EnqueueEvent(HostRejected, entry);
					}
					else if (TryParseUserBetween(line, out entry))
					{
						EnqueueEvent(ConnectFailed, entry);
					}
					else if (TryParseAddressOnly(line, out entry))
					{
						EnqueueEvent(SessionAborted, entry);
					}
					else if (TryParseTrailingAddress(line, out entry))
					{
						EnqueueEvent(ClientRejected, entry);
					}
				}
				catch (Exception e)
				{
					Logger.Error(string.Format(StringTable.Get(8602), DisplayName, e, line));
				}
			}
		}
	}

	private bool TryParseAfter(string line, string marker, out Alert entry)
	{
		entry = new Alert();

		if (!line.Contains(marker))
		{
			return false;
		}

		var addressStart = line.IndexOf(marker) + marker.Length;
		var addressEnd = line.IndexOf(' ', addressStart + 1);

		if (-1 == addressEnd)
		{
			addressEnd = line.Length;
		}

		entry.Address = IpAddressRange.Parse(line.Substring(addressStart, addressEnd - addressStart).Trim('.').Trim(',').Trim());

		if (line.Contains(StringTable.Get(8637)))
		{
			var userStart = line.IndexOf(StringTable.Get(8637)) + StringTable.Get(8637).Length;
			entry.UserName = line.Substring(userStart).Trim('.').Trim();
		}

		return true;
	}

	private bool TryParseCommonA(string line, out Alert entry)
	{
		return TryParseCommon(line, out entry) && line.Contains(StringTable.Get(9797));
	}

	private bool TryParseCommonB(string line, out Alert entry)
	{
		return TryParseCommon(line, out entry) && line.Contains(StringTable.Get(9803));
	}

	private bool TryParseCommonC(string line, out Alert entry)
	{
		return TryParseCommon(line, out entry) && line.Contains(StringTable.Get(9816));
	}

	private bool TryParseCommonD(string line, out Alert entry)
	{
		return TryParseCommon(line, out entry) && line.Contains(StringTable.Get(9828));
	}

	private bool TryParseCommonE(string line, out Alert entry)
	{
		return TryParseCommon(line, out entry) && line.Contains(StringTable.Get(9825));
	}

	private bool TryParseCommon(string line, out Alert entry)
	{
		entry = new Alert();

		var hasAltMarker = line.Contains(StringTable.Get(9838));
		var hasPrimaryMarkers = line.Contains(_primaryMarkers[0]) && line.Contains(_primaryMarkers[1]);

		if (hasPrimaryMarkers | hasAltMarker)
		{
			var addressStart = line.IndexOf(StringTable.Get(9731)) + StringTable.Get(9731).Length;
			entry.Address = IpAddressRange.Parse(line.Substring(addressStart).Trim('.').Trim());

			var userMarker = hasPrimaryMarkers ? _primaryMarkers[0] : StringTable.Get(9838);

			if (line.Contains(userMarker))
			{
				var userStart = line.IndexOf(userMarker) + userMarker.Length;
				var userEnd = line.IndexOf(' ', userStart + 1);
				entry.UserName = line.Substring(userStart, userEnd - userStart).Trim('.').Trim();
			}

			return true;
		}

		return false;
	}

	private bool TryParseAddressPair(string line, out Alert entry)
	{
		entry = new Alert();

		if (line.Contains(_secondaryMarkers[0]) && line.Contains(_secondaryMarkers[1]))
		{
			var addressStart = line.IndexOf(_secondaryMarkers[0]) + _secondaryMarkers[0].Length;
			var addressEnd = line.IndexOf(' ', addressStart + 1);

			if (-1 == addressEnd)
			{
				addressEnd = line.Length;
			}

			entry.Address = IpAddressRange.Parse(line.Substring(addressStart, addressEnd - addressStart).Trim(',').Trim());
		}

		return entry.Address.IsValid;
	}

	private bool TryParseUserBetween(string line, out Alert entry)
	{
		entry = new Alert();

		if (!line.Contains(StringTable.Get(9764)))
		{
			return false;
		}

		var addressStart = line.IndexOf(StringTable.Get(9789)) + StringTable.Get(9789).Length;
		var addressEnd = line.IndexOf(' ', addressStart + 1);
		entry.Address = IpAddressRange.Parse(line.Substring(addressStart, addressEnd - addressStart).Trim('.').Trim(',').Trim());

		var userStart = line.IndexOf(StringTable.Get(9764)) + StringTable.Get(9764).Length;
		var userEnd = line.IndexOf(',', userStart + 1);
		entry.UserName = line.Substring(userStart, userEnd - userStart).Trim(',').Trim();

		return true;
	}

	private bool TryParseAddressOnly(string line, out Alert entry)
	{
		entry = new Alert();

		if (!line.Contains(StringTable.Get(9922)))
		{
			return false;
		}

		var addressStart = line.IndexOf(StringTable.Get(9974)) + StringTable.Get(9974).Length;
		var addressEnd = line.IndexOf(' ', addressStart + 1);
		entry.Address = IpAddressRange.Parse(line.Substring(addressStart, addressEnd - addressStart).Trim('.').Trim(',').Trim());

		return true;
	}

	private bool TryParseTrailingAddress(string line, out Alert entry)
	{
		entry = new Alert();

		if (!line.Contains(StringTable.Get(9979)))
		{
			return false;
		}

		var userStart = line.IndexOf(StringTable.Get(9979)) + StringTable.Get(9979).Length;
		var userEnd = line.IndexOf(' ', userStart + 1);
		entry.UserName = line.Substring(userStart, userEnd - userStart).Trim('<', '>', '.', ',').Trim();

		var addressStart = line.IndexOf(StringTable.Get(9900)) + StringTable.Get(9900).Length;
		entry.Address = IpAddressRange.Parse(line.Substring(addressStart).Trim('.').Trim(',').Trim());

		return true;
	}
}

using System;
using System.Linq;
using System.Threading;

/// <summary>
/// Polls one subscription, then reads connection messages and log messages, pulls a value out of
/// them and reports the events they match.
/// </summary>
internal sealed class SignalPoller : PollerBase
{
	/// <summary>
	/// Component name.
	/// </summary>
	protected override string Description => ResourceStrings.bj(10966);

	/// <summary>
	/// Component description.
	/// </summary>
	protected override string FullName => Description + ResourceStrings.bj(11047) + axl.k + ResourceStrings.bj(11032);

	internal SignalPoller(HostOptions options) : base(options)
	{
		bh = new string[]{ResourceStrings.bj(11028), ResourceStrings.bj(11098), ResourceStrings.bj(11184), ResourceStrings.bj(11149)};
		Subscription subscription = new Subscription(options.x[0]);
		subscription.aya = new string[]{ResourceStrings.bj(11247)};
		axl = subscription;
	}

	/// <summary>
	/// Polls the subscription for new messages once a second.
	/// </summary>
	protected override void PollLoop()
	{
		try
		{
			// Any exception ends polling for good; it is reported once and the loop is not
			// restarted.
			while (true)
			{
				pm.a<Message>(this.axl.a(), this.OnMessage);
				Thread.Sleep(1000);
			}
		}
		catch (Exception ex)
		{
			ErrorReporter.bz_.a(ex, null);
		}
	}

	private void HandleMessage(Message message)
	{
		try
		{
			switch (message.g)
			{
				case Severity.a:
					{
						this.ProcessConnection(message);
						break;
					}
				case Severity.b:
					{
						this.ProcessLogMessage(message);
						break;
					}
			}
		}
		catch
		{
			// The exception is dropped here and only the message is logged.
			Log.j(string.Format(ResourceStrings.bj(8935), this.Description, message));
		}
	}

	/// <summary>
	/// Processes a log message.
	/// </summary>
	private void ProcessLogMessage(Message message)
	{
		try
		{
			string text = null;
			// Other message kinds yield no value, so nothing is reported for them.
			switch (message.axn)
			{
				case MessageKind.b:
					this.ExtractValue(message, out text);
					break;
				case MessageKind.d:
					this.ExtractQuotedValue(message.f, out text);
					break;
				case MessageKind.e:
					this.ExtractQuotedField(message.f, out text);
					break;
			}
			if (!string.IsNullOrEmpty(text))
			{
				this.e(message.c, text);
			}
		}
		catch (Exception ex)
		{
			Log.j(string.Format(ResourceStrings.bj(8969), this.Description, message, ex));
		}
	}

	/// <summary>
	/// Reports the events that a message matches.
	/// </summary>
	private void ProcessConnection(Message message)
	{
		var entry = new ConfigEntry
		{
			ajf = message.e,
			j = this.f(message.c)
		};
		// These checks are independent, so one message can report several events with the same
		// entry.
		if (this.StartsWithFirstMarker(message))
		{
			this.b(axg, entry);
		}
		if (this.StartsWithKnownPrefix(message))
		{
			this.b(axh, entry);
		}
		if (this.StartsWithSecondMarker(message))
		{
			this.b(axi, entry);
		}
		if (this.StartsWithThirdMarker(message))
		{
			this.b(axj, entry);
		}
		if (this.ContainsMarker(message))
		{
			this.b(axk, entry);
		}
	}

	/// <summary>
	/// Extracts the value from a message split into words.
	/// </summary>
	private void ExtractValue(Message message, out string value)
	{
		value = null;

		var words = message.f.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

		// Needs at least four words, because the fourth word is Base64-decoded as UTF-8 and only
		// the text before its first NUL character is kept.
		if (words.Length > 3 && ResourceStrings.bj(9128) == words[1].ToUpperInvariant())
		{
			if (ResourceStrings.bj(9102) == words[2].ToUpperInvariant())
			{
				// new char[1] holds a single NUL character, so the decoded text is split on NUL.
				var parts = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(words[3])).Split(new char[1], StringSplitOptions.RemoveEmptyEntries);
				if (0 != parts.Length) value = parts[0];
				return;
			}
		}

		if (words.Length > 2)
		{
			if (ResourceStrings.bj(9092) == words[1].ToUpperInvariant())
			{
				if (words[2].ToUpperInvariant().StartsWith(ResourceStrings.bj(9091)))
				{
					this.c(message.c);
					// With only three words, the value follows the matched prefix inside the third
					// word; angle brackets around it are trimmed.
					value = words.Length > 3 ? words[3] : words[2].Substring(ResourceStrings.bj(9091).Length);
					value = value.Trim(new char[]{'<', '>'});
					return;
				}
			}
		}

		if (words.Length > 1)
		{
			if (ResourceStrings.bj(9128) == words[1].ToUpperInvariant())
			{
				this.c(message.c);
				return;
			}

			if (this.d(message.c))
			{
				try
				{
					// With exactly two words the second word is Base64-decoded; with more words it
					// is used as it stands.
					value = words.Length > 2 ? words[1] : System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(words[1]));
				}
				catch (FormatException)
				{
					// If the text is not valid Base64, the value falls back to ConfigEntry.aje and
					// is not left null.
					value = ConfigEntry.aje;
				}
			}
		}
	}

	/// <summary>
	/// Extracts the quoted third word when the second word matches.
	/// </summary>
	private void ExtractQuotedValue(string text, out string value)
	{
		value = null;
		var array = text.Split(new char[]{' '}, StringSplitOptions.RemoveEmptyEntries);
		if (2 < array.Length && ResourceStrings.bj(8281) == array[1].ToUpperInvariant())
		{
			value = array[2].Trim(new char[]{'"'});
		}
	}

	/// <summary>
	/// Extracts the quoted fourth word when the third word matches.
	/// </summary>
	private void ExtractQuotedField(string text, out string value)
	{
		value = null;
		var array = text.Split(new char[]{' '}, StringSplitOptions.RemoveEmptyEntries);
		// Five words are required, although only the fourth is read.
		if (4 < array.Length && ResourceStrings.bj(14363) == array[2].ToUpperInvariant())
		{
			value = array[3].Trim(new char[]{'"'});
		}
	}

	/// <summary>
	/// Checks if the message starts with the first marker.
	/// </summary>
	///
	/// <param name="message">The message.</param>
	///
	/// <returns>True if it matches.</returns>
	private bool StartsWithFirstMarker(Message message)
	{
		return MessageKind.b == message.axn && message.f.ToUpperInvariant().StartsWith(ResourceStrings.bj(14344));
	}

	/// <summary>
	/// Checks if the message starts with one of the known prefixes.
	/// </summary>
	///
	/// <param name="message">The message.</param>
	///
	/// <returns>True if it matches.</returns>
	private bool StartsWithKnownPrefix(Message message)
	{
		if (MessageKind.b != message.axn) return false;

		return this.bh.Any(prefix => message.f.ToUpperInvariant().StartsWith(prefix));
	}

	/// <summary>
	/// Checks if the message starts with the second marker.
	/// </summary>
	///
	/// <param name="message">The message.</param>
	///
	/// <returns>True if it matches.</returns>
	private bool StartsWithSecondMarker(Message message)
	{
		return MessageKind.b == message.axn && message.f.ToUpperInvariant().StartsWith(ResourceStrings.bj(14435));
	}

	/// <summary>
	/// Checks if the message starts with the third marker.
	/// </summary>
	///
	/// <param name="message">The message.</param>
	///
	/// <returns>True if it matches.</returns>
	private bool StartsWithThirdMarker(Message message)
	{
		return MessageKind.d == message.axn && message.f.ToUpperInvariant().StartsWith(ResourceStrings.bj(14682));
	}

	/// <summary>
	/// Checks if the message contains the marker.
	/// </summary>
	///
	/// <param name="message">The message.</param>
	///
	/// <returns>True if it matches.</returns>
	private bool ContainsMarker(Message message)
	{
		return MessageKind.e == message.axn && message.f.ToUpperInvariant().Contains(ResourceStrings.bj(14830));
	}

	private void OnMessage(Message message)
	{
		this.HandleMessage(message);
	}
}

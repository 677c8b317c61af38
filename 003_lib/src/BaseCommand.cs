using System;
using System.Globalization;
using System.Linq;

internal abstract class BaseCommand : CommandWithHelp
{
	protected override CommandGroup2 CommandFactory
	{
		get
		{
			return new CommandCatalog();
		}
	}
	protected HelpOption DefaultOption
	{
		get
		{
			return new HelpOption(ResourceStrings.Lookup(21536), ResourceStrings.Lookup(21527))
			{
				Required = false,
				Note = ResourceStrings.Lookup(21584)
			};
		}
	}
	/// <summary>
	/// A missing argument or the skip word gives defaultValue. Otherwise the argument must be a
	/// positive integer made only of digits: "5" gives 5, while "-5", "+5" or "0" throw.
	/// </summary>
	public static int ParseOptionalInt(string[] args, int index, int defaultValue = 2147483647)
	{
		if (args.Length > index && args[index] != ResourceStrings.Lookup(21720))
		{
			int result;
			if (!int.TryParse(args[index], NumberStyles.None, CultureInfo.InvariantCulture, out result) || result <= 0)
			{
				throw new ArgumentException(ResourceStrings.Lookup(21698));
			}
			return result;
		}
		return defaultValue;
	}
	/// <summary>
	/// Sleeps 10 s first, then requests the log and waits up to 30 s for it to arrive, so a call
	/// can block for about 40 s.
	/// </summary>
	protected LogEntry[] CollectResults()
	{
		Delay.Pause(10000);
		Action<EventHandler<LogEventArgs>> subscribe;
		if ((subscribe = BaseCommand.ResultHandlers.subscribeHandler) == null)
		{
			subscribe = (BaseCommand.ResultHandlers.subscribeHandler = new Action<EventHandler<LogEventArgs>>(BaseCommand.ResultHandlers.Instance.Subscribe));
		}
		Action<EventHandler<LogEventArgs>> unsubscribe;
		if ((unsubscribe = BaseCommand.ResultHandlers.unsubscribeHandler) == null)
		{
			unsubscribe = (BaseCommand.ResultHandlers.unsubscribeHandler = new Action<EventHandler<LogEventArgs>>(BaseCommand.ResultHandlers.Instance.Unsubscribe));
		}
		Action request;
		if ((request = BaseCommand.ActionHolder.Callback) == null)
		{
			request = (BaseCommand.ActionHolder.Callback = new Action(EventHub.RequestLog));
		}
		return CompletionGate.WaitForEvent<LogEventArgs>(subscribe, unsubscribe, request, 30000, null).Entries;
	}
	/// <summary>
	/// Keeps entries that are not null and not empty, then returns the last count of them with a
	/// separator after each. For example, 5 such entries with count 2 return entries 4 and 5.
	/// </summary>
	public static string JoinLastResults(LogEntry[] entries, int count = 2147483647)
	{
		LogEntry[] source = entries;
		if (entries == null)
		{
			source = Array.Empty<LogEntry>();
		}
		Func<LogEntry, bool> filter;
		if ((filter = BaseCommand.ResultHandlers.isActiveFilter) == null)
		{
			filter = (BaseCommand.ResultHandlers.isActiveFilter = new Func<LogEntry, bool>(BaseCommand.ResultHandlers.Instance.IsActive));
		}
		LogEntry[] active = source.Where(filter).ToArray<LogEntry>();
		Func<LogEntry, string> formatter;
		if ((formatter = BaseCommand.ResultHandlers.resultFormatter) == null)
		{
			formatter = (BaseCommand.ResultHandlers.resultFormatter = new Func<LogEntry, string>(BaseCommand.ResultHandlers.Instance.FormatResult));
		}
		return string.Concat(active.Skip(Math.Max(0, active.Length - count))
			.Select(formatter).ToArray<string>());
	}
	[Serializable]
	private sealed class ResultHandlers
	{
		public static readonly BaseCommand.ResultHandlers Instance = new BaseCommand.ResultHandlers();
		public ResultHandlers()
		{
		}
		internal void Subscribe(EventHandler<LogEventArgs> handler)
		{
			EventHub.LogReceived += handler;
		}
		internal void Unsubscribe(EventHandler<LogEventArgs> handler)
		{
			EventHub.LogReceived -= handler;
		}
		internal bool IsActive(LogEntry entry)
		{
			return entry != null && !entry.IsEmpty;
		}
		internal string FormatResult(LogEntry entry)
		{
			string result;
			if (entry == null)
			{
				result = null;
			}
			else
			{
				result = entry.ToString();
			}
			// A null entry still adds the separator, because null concatenates as an empty string.
			return result + ResourceStrings.Lookup(21554);
		}
		public static Action<EventHandler<LogEventArgs>> subscribeHandler;
		public static Action<EventHandler<LogEventArgs>> unsubscribeHandler;
		public static Func<LogEntry, bool> isActiveFilter;
		public static Func<LogEntry, string> resultFormatter;
	}
	private static class ActionHolder
	{
		public static Action Callback;
	}
}

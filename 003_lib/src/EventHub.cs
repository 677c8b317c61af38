using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;

/// <summary>
/// The console program's link to the running service: one named-pipe connection to the service's
/// command server. Each frame is a 4-byte length in machine byte order, then one command byte and
/// UTF-8 text. Requests go out with their command code; replies (code + 1), pushes and errors
/// (code 1) come back on a reader thread and are raised as the events below.
/// </summary>
internal static partial class EventHub
{
	private static readonly object syncRoot = new object();
	private static NamedPipeClientStream pipe;
	private static Thread reader;

	/// <summary>
	/// The pipe the service listens on. The name is taken from the service's framing class, so both
	/// ends use the same text: from the program that was started (the service's own exe), else from
	/// a loaded assembly that holds it (a process that hosts the service's assembly). It is looked up
	/// again at Open while it is not known.
	/// </summary>
	public static string PipeName = FindPipeName();

	private static string FindPipeName()
	{
		try
		{
			var type = System.Reflection.Assembly.GetEntryAssembly()?.GetType("FramedStream")
				?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("FramedStream", false)).FirstOrDefault(t => t != null);
			var field = type?.GetField("Marker", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
			var name = field?.GetValue(null) as string;
			const string prefix = @"\\.\pipe\";
			if (name != null && name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
				name = name.Substring(prefix.Length);
			return name;
		}
		catch (Exception)
		{
			return null;
		}
	}

	public static bool IsConnected
	{
		get
		{
			var p = pipe;
			return p != null && p.IsConnected;
		}
	}

	/// <summary>
	/// Opens the connection if it is not open yet, waiting up to timeout milliseconds for the
	/// service.
	/// </summary>
	public static void Open(int timeout)
	{
		lock (syncRoot)
		{
			if (IsConnected)
				return;
			if (string.IsNullOrEmpty(PipeName))
				PipeName = FindPipeName();
			if (string.IsNullOrEmpty(PipeName))
				throw new ErrorException(OrdinalSlot.Slot27, Array.Empty<string>());
			var client = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut, PipeOptions.None);
			try
			{
				client.Connect(timeout);
			}
			catch (Exception e) when (e is TimeoutException || e is IOException || e is UnauthorizedAccessException)
			{
				client.Dispose();
				throw new ErrorException(OrdinalSlot.Slot27, new[] { e.Message });
			}
			pipe = client;
			reader = new Thread(ReadLoop) { IsBackground = true };
			reader.Start(client);
		}
	}

	/// <summary>
	/// Closes the connection.
	/// </summary>
	public static void Close()
	{
		lock (syncRoot)
		{
			var p = pipe;
			pipe = null;
			p?.Dispose();
		}
	}

	private static void ReadLoop(object state)
	{
		var stream = (Stream)state;
		try
		{
			while (true)
			{
				var header = new byte[4];
				if (!ReadExact(stream, header))
					break;
				int length = BitConverter.ToInt32(header, 0);
				if (length < 1)
					break;
				var body = new byte[length];
				if (!ReadExact(stream, body))
					break;
				Dispatch(body[0], Encoding.UTF8.GetString(body, 1, body.Length - 1));
			}
		}
		catch (Exception)
		{
		}
		lock (syncRoot)
		{
			if (ReferenceEquals(pipe, stream))
				pipe = null;
		}
		Disconnected?.Invoke(null, EventArgs.Empty);
	}

	private static bool ReadExact(Stream stream, byte[] buffer)
	{
		int offset = 0;
		while (offset < buffer.Length)
		{
			int read = stream.Read(buffer, offset, Math.Min(65536, buffer.Length - offset));
			if (read == 0)
				return false;
			offset += read;
		}
		return true;
	}

	/// <summary>
	/// Sends one frame: the command byte followed by the UTF-8 text.
	/// </summary>
	public static void Send(byte command, string text = null)
	{
		Open(10000);
		var body = new byte[1 + (text == null ? 0 : Encoding.UTF8.GetByteCount(text))];
		body[0] = command;
		if (text != null)
			Encoding.UTF8.GetBytes(text, 0, text.Length, body, 1);
		lock (syncRoot)
		{
			var p = pipe;
			if (p == null)
				throw new ErrorException(OrdinalSlot.Slot27, Array.Empty<string>());
			p.Write(BitConverter.GetBytes(body.Length), 0, 4);
			for (int offset = 0; offset < body.Length; offset += 65536)
				p.Write(body, offset, Math.Min(65536, body.Length - offset));
			p.Flush();
		}
	}

	private static void Dispatch(byte code, string text)
	{
		switch (code)
		{
			case 1:
				var info = ErrorInfo.Parse(text);
				ErrorReceived?.Invoke(info.Code, info);
				break;
			case 17:
				LicenseReceived?.Invoke(null, new LicenseEventArgs(text));
				break;
			case 49:
				SettingsReceived?.Invoke(null, new SettingsEventArgs(text));
				break;
			case 51:
				SettingsSaved?.Invoke(null, new SettingsEventArgs());
				break;
			case 53:
				ConfigApplied?.Invoke(null, EventArgs.Empty);
				break;
			case 81:
				PrimaryListReceived?.Invoke(null, DataBundle.Parse(text));
				break;
			case 83:
				PrimaryListChanged?.Invoke(null, DataBundle.Parse(text));
				break;
			case 97:
				SecondaryListReceived?.Invoke(null, DataBundle.Parse(text));
				break;
			case 99:
				SecondaryListChanged?.Invoke(null, DataBundle.Parse(text));
				break;
			case 119:
				int format;
				ProgressChanged?.Invoke(int.TryParse(text, out format) ? format : 0);
				break;
			case 129:
				EntriesReceived?.Invoke(null, ItemsEventArgs.Parse(text));
				break;
			case 179:
				GeoIpRestarted?.Invoke(null, EventArgs.Empty);
				break;
			case 209:
			case 210:
				LogReceived?.Invoke(null, LogEventArgs.Parse(text));
				break;
			case 113:
			case 115:
			case 117:
				DispatchProfiles(code, text);
				break;
			case 212:
				DescriptorReceived?.Invoke(null, new DescriptorEventArgs { Descriptor = Descriptor.FromXml(text) });
				break;
			case 214:
				SessionStarted?.Invoke(null, new TextEventArgs { Text = text });
				break;
			case 215:
				bool flag;
				SessionFailed?.Invoke(null, new FlagEventArgs { Flag = bool.TryParse(text, out flag) && flag });
				break;
		}
	}

	/// <summary>
	/// An error reply starts with the code of the request that failed. This tells whether that
	/// request is one of those a waiter for T makes; a waiter ends only on its own errors. For other
	/// types every error counts.
	/// </summary>
	public static bool IsErrorFor<T>(byte code)
	{
		byte[] own;
		if (typeof(T) == typeof(SettingsEventArgs))
			own = new byte[] { 48, 50 };
		else if (typeof(T) == typeof(DataBundle))
			own = new byte[] { 80, 82, 96, 98 };
		else if (typeof(T) == typeof(LogEventArgs))
			own = new byte[] { 208 };
		else if (typeof(T) == typeof(ItemsEventArgs))
			own = new byte[] { 128 };
		else
		{
			own = null;
			ProfileCodes(typeof(T), ref own);
			if (own == null)
				return true;
		}
		return own.Contains(code);
	}

	static partial void DispatchProfiles(byte code, string text);

	static partial void ProfileCodes(Type type, ref byte[] own);

	public static event Action<byte, ErrorInfo> ErrorReceived;
	public static event EventHandler Disconnected;
	public static event EventHandler<LicenseEventArgs> LicenseReceived;
	public static event EventHandler<SettingsEventArgs> SettingsReceived;
	public static event EventHandler<SettingsEventArgs> SettingsSaved;
	public static event EventHandler<EventArgs> ConfigApplied;
	public static event EventHandler<DataBundle> PrimaryListReceived;
	public static event EventHandler<DataBundle> PrimaryListChanged;
	public static event EventHandler<DataBundle> SecondaryListReceived;
	public static event EventHandler<DataBundle> SecondaryListChanged;
	public static event Action<int> ProgressChanged;
	public static event EventHandler<ItemsEventArgs> EntriesReceived;
	public static event EventHandler<EventArgs> GeoIpRestarted;
	public static event EventHandler<LogEventArgs> LogReceived;
	public static event EventHandler<DescriptorEventArgs> DescriptorReceived;
	public static event EventHandler<TextEventArgs> SessionStarted;
	public static event EventHandler<FlagEventArgs> SessionFailed;

	public static void RequestLicense() => Send(16);
	public static void RequestSettings() => Send(48);
	public static void SaveSettings(AppSettings2 settings) => Send(50, settings.ToXml());
	public static void ApplyConfig() => Send(52);
	public static void RequestPrimaryList() => Send(80);
	public static void SavePrimaryList(AddressRule[] items) => Send(82, new DataBundle { Items = items }.ToJson());
	public static void RequestSecondaryList() => Send(96);
	public static void SaveSecondaryList(AddressRule[] items) => Send(98, new DataBundle { Items = items }.ToJson());
	public static void Refresh() => Send(118);
	public static void RequestEntries() => Send(128);
	public static void RestartGeoIp() => Send(178);
	public static void RequestLog() => Send(208);
	public static void RequestDescriptor() => Send(211);
	public static void Connect(Descriptor descriptor) => Send(213, descriptor.ToJson());
}

/// <summary>
/// An error reply: the code of the failed request, then a separator and the service's error
/// (JSON: errorCode, errorParams, message); Text is its message.
/// </summary>
public sealed class ErrorInfo
{
	public byte Code;

	public string Text;

	public static ErrorInfo Parse(string body)
	{
		body = body ?? string.Empty;
		int digits = 0;
		while (digits < body.Length && digits < 3 && char.IsDigit(body[digits]))
			digits++;
		byte code = 0;
		if (digits > 0)
			byte.TryParse(body.Substring(0, digits), out code);
		int brace = body.IndexOf('{', digits);
		return new ErrorInfo { Code = code, Text = brace < 0 ? body.Substring(digits) : (string)Newtonsoft.Json.Linq.JObject.Parse(body.Substring(brace))["message"] };
	}

	public string FormattedMessage => Text;

	public override string ToString() => Text;
}

/// <summary>
/// A failure reported by the service, or the loss of the connection to it.
/// </summary>
internal sealed class ErrorException : Exception
{
	public ErrorException(ErrorInfo info) : base(info.Text)
	{
		Info = info;
	}

	public ErrorException(OrdinalSlot slot, params string[] details) : base("Error " + (int)slot + string.Concat(details.Select(d => ": " + d)))
	{
		Slot = slot;
	}

	public readonly ErrorInfo Info;

	public readonly OrdinalSlot Slot;
}

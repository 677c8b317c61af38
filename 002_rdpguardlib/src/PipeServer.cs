/*
 * Runs a named-pipe server that accepts clients one after another and gives each connection its
 * own reader and writer threads. The listener thread keeps a fresh pipe instance ready after each
 * accept, and each connection's reader passes every incoming frame to MessageReceived with the
 * caller's identity. The identity is found by impersonating the client. Replies and broadcasts go
 * into a per-connection queue that the writer thread drains. The connections list is shared
 * between threads and is only touched under its own lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Microsoft.Win32.SafeHandles;

internal sealed class PipeServer
{
	private readonly List<PipeConnection> connections = new List<PipeConnection>();

	private string pipeName;

	private bool isRunning;

	private Action clientDisconnected;

	public bool IsRunning
	{
		get
		{
			return isRunning;
		}
		private set
		{
			isRunning = value;
		}
	}

	public event Action<byte[], bool, Action<byte[]>, string> MessageReceived;

	public event Action<string, Exception> Error;

	private struct NativeSecurityAttributes
	{
		public int Length;

		public IntPtr SecurityDescriptor;

		public int InheritHandle;
	}

	[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
	private static extern SafePipeHandle CreateNamedPipe(string name, uint openMode, uint pipeMode, uint maxInstances, uint outBufferSize, uint inBufferSize, uint defaultTimeout, ref NativeSecurityAttributes securityAttributes);

	/// <summary>
	/// Starts the listener on a background thread, so the process can exit without stopping it.
	/// </summary>
	public void Start3(string name)
	{
		pipeName = name;
		NamedPipeServerStream pipe = CreatePipe(firstInstance: true);
		IsRunning = true;
		new Thread(delegate()
		{
			Listen(pipe);
		})
		{
			IsBackground = true
		}.Start();
	}

	private NamedPipeServerStream CreatePipe(bool firstInstance)
	{
		NativeSecurityAttributes pipeSecurityDescriptor = default(NativeSecurityAttributes);
		RawSecurityDescriptor descriptor = new RawSecurityDescriptor("D:(A;OICI;GA;;;BA)(A;OICI;GA;;;SY)(A;OICI;GRGWGX;;;IU)");
		byte[] array = new byte[descriptor.BinaryLength];
		descriptor.GetBinaryForm(array, 0);
		GCHandle gCHandle = GCHandle.Alloc(array, GCHandleType.Pinned);
		try
		{
			pipeSecurityDescriptor.Length = Marshal.SizeOf(typeof(NativeSecurityAttributes));
			pipeSecurityDescriptor.SecurityDescriptor = gCHandle.AddrOfPinnedObject();
			return NamedPipeStandIn.Create(pipeName, firstInstance);
		}
		finally
		{
			gCHandle.Free();
		}
	}

	/// <summary>
	/// The next instance is created before the accepted pipe is handed to a connection, so a new
	/// client can connect while this one is set up. If setup fails, only this client's pipe is
	/// closed.
	/// </summary>
	private void Listen(NamedPipeServerStream pipe)
	{
		while (IsRunning)
		{
			try
			{
				pipe.WaitForConnection();
			}
			catch (Exception ex)
			{
				ReportError(StringTable.bj(57044), ex);
				NamedPipeServerStream namedPipeServerStream = CreateNextPipe();
				pipe.Dispose();
				pipe = namedPipeServerStream;
				continue;
			}
			NamedPipeServerStream namedPipeServerStream2 = CreateNextPipe();
			PipeConnection connection = null;
			try
			{
				connection = new PipeConnection(pipe, ReportError);
				lock (connections)
				{
					connections.Add(connection);
				}
				new Thread(delegate()
				{
					ReadLoop(connection);
				})
				{
					IsBackground = true
				}.Start();
			}
			catch (Exception ex2)
			{
				connection?.Close();
				pipe.Dispose();
				lock (connections)
				{
					connections.Remove(connection);
				}
				ReportError(StringTable.bj(57025), ex2);
			}
			pipe = namedPipeServerStream2;
		}
	}

	/// <summary>
	/// Retries once a second until a pipe is created. An error is reported only when its HResult
	/// and message differ from the previous failure, so a repeating fault is logged once.
	/// </summary>
	private NamedPipeServerStream CreateNextPipe()
	{
		string lastError = null;
		while (true)
		{
			try
			{
				return CreatePipe(firstInstance: false);
			}
			catch (Exception ex)
			{
				string text = ex.HResult.ToString() + StringTable.bj(57227) + ex.Message;
				if (lastError != text)
				{
					lastError = text;
					ReportError(StringTable.bj(57287), ex);
				}
			}
			Thread.Sleep(1000);
		}
	}

	/// <summary>
	/// WaitForData blocks until every queued reply has been written, so requests from one client
	/// are handled one at a time after earlier replies go out. Frames are capped at 16777216 bytes.
	/// Identity is reloaded for each message. A missing SID throws, is reported, and ends the
	/// connection.
	/// </summary>
	private void ReadLoop(PipeConnection connection)
	{
		byte[] array = null;
		try
		{
			while (connection.WaitForData())
			{
				ClientIdentity identity = new ClientIdentity();
				array = FramedStream.ReadFrame(connection.pipe, 16777216);
				identity.IsAdmin = false;
				identity.UserSid = null;
				connection.pipe.RunAsClient(identity.LoadIdentity);
				if (identity.UserSid == null)
				{
					throw new UnauthorizedAccessException(StringTable.bj(56373));
				}
				connection.IsAdmin = identity.IsAdmin;
				connection.UserSid = identity.UserSid;
				Action<byte[], bool, Action<byte[]>, string> action = MessageReceived;
				action?.Invoke(array, identity.IsAdmin, connection.Enqueue, identity.UserSid);
			}
		}
		catch (EndOfStreamException)
		{
		}
		catch (ObjectDisposedException)
		{
		}
		catch (Exception ex)
		{
			ReportError(StringTable.bj(56363), ex);
		}
		finally
		{
			connection.Close();
			lock (connections)
			{
				connections.Remove(connection);
			}
			Action action2 = clientDisconnected;
			action2?.Invoke();
		}
	}

	/// <summary>
	/// Exceptions thrown by Error handlers are swallowed so they cannot end the listener, reader or
	/// writer threads.
	/// </summary>
	private void ReportError(string message, Exception exception)
	{
		try
		{
			Action<string, Exception> action = Error;
			action?.Invoke(message, exception);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Works on a copy of the list, so Enqueue, which may close a connection, runs outside the list
	/// lock. Connections that have not yet sent a message have no UserSid and are skipped.
	/// </summary>
	public void Broadcast(byte[] data, bool adminOnly = false, string userSid = null)
	{
		PipeConnection[] array;
		lock (connections)
		{
			array = connections.ToArray();
		}
		PipeConnection[] array2 = array;
		for (int index = 0; index < array2.Length; index++)
		{
			PipeConnection connection = array2[index];
			if (connection.UserSid == null)
			{
				continue;
			}
			if (adminOnly && !connection.IsAdmin)
			{
				continue;
			}
			if (userSid != null && connection.UserSid != userSid)
			{
				continue;
			}
			connection.Enqueue(data);
		}
	}

	private sealed class PipeConnection
	{
		private readonly Action<string, Exception> onError;

		private readonly Queue<byte[]> queue = new Queue<byte[]>();

		private bool closed;

		public readonly NamedPipeServerStream pipe;

		public volatile string UserSid;

		public volatile bool IsAdmin;

		public PipeConnection(NamedPipeServerStream stream, Action<string, Exception> errorHandler)
		{
			pipe = stream;
			new Thread(WriteLoop)
			{
				IsBackground = true
			}.Start();
			onError = errorHandler;
		}

		/// <summary>
		/// Once 256 messages are waiting, the connection is reported and closed instead of blocking
		/// the caller. For example, a 257th message with first byte 5 closes it and logs 5, its
		/// length, 256 and the queued byte total.
		/// </summary>
		public void Enqueue(byte[] data)
		{
			lock (queue)
			{
				if (closed)
				{
					return;
				}
				if (queue.Count >= 256)
				{
					long totalBytes = queue.Sum((byte[] o) => (long)o.Length);
					int firstByte = (data.Length == 0) ? (-1) : data[0];
					onError(StringTable.bj(53483) + firstByte + StringTable.bj(53557) + data.Length + StringTable.bj(53542) + queue.Count + StringTable.bj(53704) + totalBytes, new IOException(StringTable.bj(53741)));
					Close();
				}
				else
				{
					queue.Enqueue(data);
					Monitor.PulseAll(queue);
				}
			}
		}

		/// <summary>
		/// Returns false once the connection is closed, which ends the reader loop.
		/// </summary>
		public bool WaitForData()
		{
			lock (queue)
			{
				while (queue.Count > 0 && !closed)
				{
					Monitor.Wait(queue);
				}
				return !closed;
			}
		}

		/// <summary>
		/// Dequeues under the lock but writes outside it, so Enqueue and Close are not held up by a
		/// slow client. The pulse wakes WaitForData when the queue empties.
		/// </summary>
		private void WriteLoop()
		{
			byte[] array = null;
			try
			{
				while (true)
				{
					lock (queue)
					{
						while (queue.Count == 0 && !closed)
						{
							Monitor.Wait(queue);
						}
						if (closed)
						{
							break;
						}
						array = queue.Dequeue();
						Monitor.PulseAll(queue);
					}
					FramedStream.WriteFrame(pipe, array);
				}
			}
			catch (ObjectDisposedException)
			{
			}
			catch (Exception ex)
			{
				int firstByte = (array != null && array.Length != 0) ? array[0] : (-1);
				onError(StringTable.bj(56927) + firstByte + StringTable.bj(57112) + array?.Length, ex);
			}
			finally
			{
				Close();
			}
		}

		/// <summary>
		/// Idempotent. Disposing the pipe makes blocked reads and writes throw
		/// ObjectDisposedException, which both loops treat as a normal end. The pulse releases any
		/// thread waiting on the queue.
		/// </summary>
		public void Close()
		{
			lock (queue)
			{
				if (!closed)
				{
					closed = true;
					queue.Clear();
					pipe.Dispose();
					Monitor.PulseAll(queue);
				}
			}
		}
	}

	private sealed class ClientIdentity
	{
		public string UserSid;

		public bool IsAdmin;

		/// <summary>
		/// Called through RunAsClient, so GetCurrent(true) returns the client's impersonation
		/// token. If the thread is not impersonating it returns null, and UserSid stays null.
		/// </summary>
		internal void LoadIdentity()
		{
			WindowsIdentity current = WindowsIdentity.GetCurrent(true);
			try
			{
				UserSid = current?.User?.Value;
				IsAdmin = current != null && new WindowsPrincipal(current).IsInRole(WindowsBuiltInRole.Administrator);
			}
			finally
			{
				current?.Dispose();
			}
		}
	}
}

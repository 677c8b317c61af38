/*
 * A one-shot completion signal that lets a thread wait until a callback finishes or fails.
 * Callbacks run through RunGuarded under a lock, and the first one that completes sets the event.
 * After that, the gate skips any later action. Wait blocks up to a timeout and then rethrows any
 * stored exception, including its own timeout. While the gate exists it listens for EventHub
 * errors and disconnects and turns them into a stored ErrorException, so waiters fail early.
 * WaitForEvent wraps one gate around the steps subscribe, trigger, wait and unsubscribe.
 */
using System;
using System.Linq;
using System.Threading;

internal sealed class CompletionGate : IDisposable
{
	public CompletionGate(Func<byte, bool> filter = null)
	{
		this.syncRoot = new object();
		this.signal = new ManualResetEvent(false);
		this.filter = filter;
		// These are static event hooks, so Dispose must run to remove this instance from EventHub.
		EventHub.ErrorReceived += this.OnErrorReceived;
		EventHub.Disconnected += this.OnDisconnected;
	}

	public void RunGuarded(Action action, bool complete = true)
	{
		object obj = this.syncRoot;
		bool flag = false;
		try
		{
			Monitor.Enter(obj, ref flag);
			// If the gate is already set or disposed, the action is skipped, so only the first
			// completion or error counts.
			if (this.signal == null || this.signal.WaitOne(0))
			{
				return;
			}
			try
			{
				action();
				// Passing complete as false lets the action run without ending the wait, so a
				// later callback can finish it.
				if (complete)
				{
					this.signal.Set();
				}
			}
			catch (Exception error)
			{
				// Storing the exception and setting the gate moves the failure to the waiting
				// thread, where Wait rethrows it.
				this.error = error;
				this.signal.Set();
			}
		}
		finally
		{
			if (flag)
			{
				Monitor.Exit(obj);
			}
		}
	}

	public void Wait(int timeout = 30000)
	{
		bool flag = this.signal.WaitOne(timeout);
		object obj = this.syncRoot;
		bool flag2 = false;
		try
		{
			Monitor.Enter(obj, ref flag2);
			// This rechecks under the lock because a callback may set the signal just after the
			// timed wait ends. Without the check, a late success would be reported as a timeout.
			if (!flag && !this.signal.WaitOne(0))
			{
				this.error = new TimeoutException(ResourceStrings.Lookup(14638));
				this.signal.Set();
			}
			bool flag3 = this.error != null;
			if (flag3)
			{
				throw this.error;
			}
		}
		finally
		{
			if (flag2)
			{
				Monitor.Exit(obj);
			}
		}
	}

	public void Dispose()
	{
		EventHub.ErrorReceived -= this.OnErrorReceived;
		EventHub.Disconnected -= this.OnDisconnected;
		bool flag = false;
		try
		{
			Monitor.Enter(this.syncRoot, ref flag);
			bool flag2 = this.signal != null;
			if (flag2)
			{
				this.signal.Dispose();
			}
			this.signal = null;
		}
		finally
		{
			bool flag3 = flag;
			if (flag3)
			{
				Monitor.Exit(this.syncRoot);
			}
		}
	}

	private void OnErrorReceived(byte code, ErrorInfo info)
	{
		bool flag = this.filter != null;
		if (flag)
		{
			// With no filter, every error code fails the gate. With a filter, only codes it
			// returns true for do.
			flag = !this.filter(code);
		}
		if (!flag)
		{
			this.RunGuarded(delegate
			{
				throw new ErrorException(info);
			}, true);
		}
	}

	private void OnDisconnected(object sender, EventArgs e)
	{
		Action action = delegate()
		{
			throw new ErrorException(OrdinalSlot.Slot27, Array.Empty<string>());
		};
		this.RunGuarded(action, true);
	}

	public static T WaitForEvent<T>(Action<EventHandler<T>> subscribe, Action<EventHandler<T>> unsubscribe, Action trigger, int timeout = 30000, Func<T, bool> filter = null)
	{
		CompletionGate gate = new CompletionGate(null);
		T result;
		try
		{
			T captured = default(T);
			EventHandler<T> handler = delegate(object sender, T argument)
			{
				// Arguments the filter rejects are ignored, and the gate stays open for the next
				// event.
				if (filter == null || filter(argument))
				{
					gate.RunGuarded(delegate
					{
						captured = argument;
					}, true);
				}
			};
			try
			{
				subscribe(handler);
				// Subscribing before the trigger keeps an event that the trigger raises at once
				// from being missed.
				trigger();
				gate.Wait(timeout);
				result = captured;
			}
			finally
			{
				unsubscribe(handler);
			}
		}
		finally
		{
			bool flag = gate != null;
			if (flag)
			{
				((IDisposable)gate).Dispose();
			}
		}
		return result;
	}

	private readonly object syncRoot;

	private readonly Func<byte, bool> filter;

	private ManualResetEvent signal;

	private Exception error;
}

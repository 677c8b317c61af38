using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// Bounded queue of up to 10000 tasks, with at most 8 running at once.
/// </summary>
internal sealed class MessageChannel
{
	private readonly string channelName;

	private int activeCount;

	private int rejectedCount;

	private readonly object syncRoot = new object();

	private readonly Queue<BackgroundTask> queue = new Queue<BackgroundTask>();

	public MessageChannel(string name)
	{
		channelName = name;
	}

	public void Start4()
	{
		new Thread(new ThreadStart(this.ProcessQueue))
		{
			IsBackground = true
		}.Start();
	}

	public bool TryEnqueue(BackgroundTask task)
	{
		lock (syncRoot)
		{
			// When full, the task is rejected rather than blocking the caller.
			if (queue.Count < 10000)
			{
				queue.Enqueue(task);
				Monitor.PulseAll(syncRoot);
				return true;
			}
			rejectedCount++;
			// Logs the 1st rejection and then every 1000th: 1, 1000, 2000 and so on. The counter
			// is never reset.
			if (rejectedCount == 1 || rejectedCount % 1000 == 0)
			{
				Logger.j(string.Format(StringTable.bj(32552), channelName, rejectedCount));
			}
			return false;
		}
	}

	private void ProcessQueue()
	{
		Logger.m(channelName + StringTable.bj(32647));
		while (true)
		{
			BackgroundTask task;
			lock (syncRoot)
			{
				// Waits until a task is queued and a slot is free. Enqueue and completion both
				// pulse.
				while (queue.Count == 0 || activeCount >= 8)
				{
					Monitor.Wait(syncRoot);
				}
				task = queue.Dequeue();
				// The slot-release handler is placed first, so the slot frees before other
				// Completed handlers run.
				task.Completed = (EventHandler)Delegate.Combine(new EventHandler(this.OnTaskCompleted), task.Completed);
				activeCount++;
			}
			try
			{
				ServiceTask.StartBackground(task);
			}
			catch (Exception ex)
			{
				// Frees the slot by hand. The handler unsubscribes itself, so raising Completed
				// below does not free it twice.
				this.OnTaskCompleted(task, EventArgs.Empty);
				task.Failure = ErrorKind.a(ex);
				task.State = Toggle.Unknown;
				Logger.j(string.Format(StringTable.bj(32759), channelName, ex));
				try
				{
					EventHandler handler = task.Completed;
					if (handler != null)
					{
						handler(task, EventArgs.Empty);
					}
				}
				catch (Exception inner)
				{
					Logger.j(string.Format(StringTable.bj(25377), channelName, inner));
				}
			}
		}
	}

	private void OnTaskCompleted(object sender, EventArgs e)
	{
		((BackgroundTask)sender).Completed -= new EventHandler(this.OnTaskCompleted);
		lock (syncRoot)
		{
			activeCount--;
			Monitor.PulseAll(syncRoot);
		}
	}
}

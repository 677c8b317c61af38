/*
 * Waits for one asynchronous result. It pauses, subscribes a success handler, and blocks on a
 * CompletionGate that fails only on errors EventHub.IsErrorFor<T0> picks out. With ShouldPrepare,
 * Prepare receives a finish handler and success does not close the gate, so Finished ends the
 * wait. Otherwise the first success ends it. Handlers are removed in finally even on timeout or
 * error.
 */
using System;

internal abstract class EventWaiter<T0> : Delay
{
	public EventHandler<T0> Succeeded;

	public EventHandler<T0> Finished;

	protected abstract void Subscribe(EventHandler<T0> handler);

	protected abstract void Unsubscribe(EventHandler<T0> handler);

	protected virtual void Prepare(EventHandler<T0> handler)
	{
	}

	protected virtual void Release(EventHandler<T0> handler)
	{
	}

	public override void RunAndWait()
	{
		Delay.Pause(10000);
		CompletionGate gate = new CompletionGate(new Func<byte, bool>(EventHub.IsErrorFor<T0>));
		try
		{
			EventHandler<T0> onSucceeded = null;
			onSucceeded = delegate(object sender, T0 argument)
			{
				gate.RunGuarded(delegate
				{
					// The handler removes itself first. When ShouldPrepare leaves the gate open, a
					// repeated event would otherwise run Succeeded again.
					this.Unsubscribe(onSucceeded);
					EventHandler<T0> succeeded = this.Succeeded;
					if (succeeded != null)
					{
						succeeded(sender, argument);
					}
				}, !this.ShouldPrepare);
			};
			EventHandler<T0> onFinished = delegate(object sender, T0 argument)
			{
				gate.RunGuarded(delegate
				{
					EventHandler<T0> finished = this.Finished;
					if (finished != null)
					{
						finished(sender, argument);
					}
				}, true);
			};
			try
			{
				bool flag = this.ShouldPrepare;
				if (flag)
				{
					this.Prepare(onFinished);
				}
				this.Subscribe(onSucceeded);
				// Wait throws a TimeoutException after 30000, or rethrows an exception from a
				// handler or a matching hub error.
				gate.Wait(30000);
			}
			finally
			{
				this.Unsubscribe(onSucceeded);
				this.Release(onFinished);
			}
		}
		finally
		{
			bool flag2 = gate != null;
			if (flag2)
			{
				((IDisposable)gate).Dispose();
			}
		}
	}

	public bool ShouldPrepare = true;
}

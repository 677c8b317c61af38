/*
 * Runs an action and then waits for one matching occurrence of an event, reporting onDone with its
 * arguments or onError with a reason. A run also fails if the timer expires, a MessageHub error
 * for T arrives, the hub's Ready event fires, or the action throws. Event and hub callbacks are
 * re-posted through the dispatcher together with the timer current at that moment. Handlers drop
 * any post whose timer no longer matches, so late callbacks from a finished run are ignored.
 */
using System;
using System.Windows.Threading;
using rdpguard_ui;

namespace Configuration
{
	sealed class TimeoutWatcher<T> : IDisposable where T: EventArgs
	{
		public TimeoutWatcher(Dispatcher dispatcher, Action<EventHandler<T>> subscribeToEvent, Action<EventHandler<T>> unsubscribeFromEvent, Action<T> onDone, Action<string> onError, Func<T,bool> conditionalPredicate = null, Action onDefaultTimeout = null)
		{
			this.dispatcher = dispatcher;
			this.subscribeToEvent = subscribeToEvent;
			this.unsubscribeFromEvent = unsubscribeFromEvent;
			this.onDone = onDone;
			this.onError = onError;
			this.conditionalPredicate = conditionalPredicate;
			this.onDefaultTimeout = onDefaultTimeout;
		}

		public bool IsRunning { get { return timer != null; } }

		/// <summary>
		/// A second Start while running is ignored, and its action is not run.
		/// </summary>
		public void Start(Action a,int seconds = 20)
		{
			if(true == IsRunning) return;

			timer = new DispatcherTimer(){ Interval = TimeSpan.FromSeconds(seconds) };
			timer.Tick += onTimeout;
			// Handlers are attached and the timer started before a() runs, so an event raised
			// synchronously inside the action is still caught.
			subscribeToEvent(onEvent);
			MessageHub.Emitted += onPregError;
			MessageHub.Ready += onAppExit;
			timer.Start();
			try
			{
				a();
			}
			catch(Exception x)
			{
				// A synchronous throw ends the run at once with a client-side error, without going
				// through the dispatcher.
				onTimerCancelledPreg(ErrorText.GetMessage(Payload.ClientSideError(x)));
			}
		}

		void onEvent(object sender,T e)
		{
			dispatcher.BeginInvoke((Action<T,DispatcherTimer>)onTimerDone,e,timer);
		}

		void onTimerDone(T e,DispatcherTimer t)
		{
			if(t == null || t != this.timer)
				return;
			// A rejected event leaves the timer running, so the watcher keeps waiting for a later
			// one.
			if(conditionalPredicate != null && !conditionalPredicate(e))
				return;

			// Dispose runs first so onDone can call Start again without the IsRunning guard
			// blocking it.
			Dispose();
			onDone(e);
		}

		void onAppExit(object sender,EventArgs e)
		{
			postError(Strings.Localize(StringDecoder.Decode(26800)));
		}

		void onTimerCancelledPreg(string reason)
		{
			Dispose();
			onError(reason);
		}

		void onPregError(byte code,Payload x)
		{
			// Errors whose code does not match T are ignored.
			if(MessageHub.MatchesCode<T>(code)) postError(ErrorText.GetMessage(x));
		}

		void postError(string reason)
		{
			dispatcher.BeginInvoke((Action<string,DispatcherTimer>)onErrorPosted,reason,timer);
		}

		void onErrorPosted(string reason,DispatcherTimer t)
		{
			if(t == null || t != this.timer)
				return;

			onTimerCancelledPreg(reason);
		}

		public void Dispose()
		{
			if(timer != null) timer.Stop();
			timer = null;
			MessageHub.Emitted -= onPregError;
			MessageHub.Ready -= onAppExit;
			unsubscribeFromEvent(onEvent);
		}

		void onTimeout(object sender,EventArgs e)
		{
			Dispose();
			// The optional timeout hook runs before onError receives the timeout text.
			if(onDefaultTimeout != null)
				onDefaultTimeout();
			onError(Strings.Localize(StringDecoder.Decode(26722)));
		}

		Dispatcher dispatcher;
		Action<EventHandler<T>> subscribeToEvent;
		Action<EventHandler<T>> unsubscribeFromEvent;
		Action<T> onDone;
		Action<string> onError;
		Func<T,bool> conditionalPredicate;
		Action onDefaultTimeout;
		DispatcherTimer timer;
	}
}

/*
 * Watches a service start on a WPF dispatcher. Initialize queues a background check that starts
 * the service if needed. The check then starts a 30-second timer on the dispatcher and subscribes
 * through MessageHub. The watch ends in FailOnTimer, which disposes and calls the error callback.
 * This happens on a failed check, a timer tick, a subscribe failure, or an emitted kind-48
 * message. A Sync carrying a profile also ends the watch, with a null error. The _timer field
 * identifies the live watch, and callbacks holding an older timer are ignored.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using rdpguard_ui;

namespace Configuration
{
    internal sealed class ServiceWatcher : IDisposable
    {
        private Dispatcher _dispatcher;
        private Action<string> _reportError;
        private DispatcherTimer _timer;

        public ServiceWatcher(Dispatcher dispatcher, Action<string> reportError)
        {
            _dispatcher = dispatcher;
            _reportError = reportError;
        }

        /// <summary>
        /// Returns early while a watch is live. After Dispose clears _timer, a new call starts a
        /// fresh watch.
        /// </summary>
        public void Initialize()
        {
            if (_timer != null)
            {
                return;
            }

            DispatcherTimer timer = new DispatcherTimer()
            {
                Interval = TimeSpan.FromSeconds(30)
            };

            _timer = timer;

            // The timer starts only after a successful check, so the 30 seconds count from then,
            // not from Initialize.
            timer.Tick += (sender, e) => FailOnTimer(timer, Strings.Localize(StringDecoder.Decode(32493)));

            MessageHub.Connected += MessageHub_Connected;
            MessageHub.Sync += MessageHub_Sync;
            MessageHub.Emitted += MessageHub_Emitted;

            // Runs on a thread-pool thread because starting the service can block for each wait's
            // full 30 seconds.
            ThreadPool.QueueUserWorkItem(state => CheckService(timer));
        }

        private void CheckService(DispatcherTimer timer)
        {
            string message = null;

            try
            {
                ServiceStatusInfo state = ServiceHelper.QueryServiceState();

                if (state.Exists == false)
                {
                    throw new InvalidOperationException(Strings.ResourceText14);
                }

                // result 1 means the start wait ran out while pending. The re-query then picks the
                // message: still start-pending, stopped after such a timeout, or any other
                // non-running state.
                int result = state.IsRunning ? 0 : ServiceHelper.StartServiceChecked();

                state = ServiceHelper.QueryServiceState();

                if (state.IsRunning == false)
                {
                    if (state.IsStartPending)
                    {
                        message = Strings.ResourceText21;
                    }
                    else if ((result == 1) && state.IsStopped)
                    {
                        message = Strings.ResourceText22;
                    }
                    else
                    {
                        message = Strings.Localize(StringDecoder.Decode(32329));
                    }
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }

            // If Dispose or a new Initialize has replaced _timer in the meantime, this stale
            // result is dropped.
            _dispatcher.BeginInvoke(new Action(() =>
            {
                if (timer != _timer)
                {
                    return;
                }

                if (message != null)
                {
                    FailOnTimer(timer, message);
                    return;
                }

                timer.Start();

                // Subscribes at once if the hub is already running; otherwise the Connected
                // handler does it later.
                HandleConnected();
            }));
        }

        private void MessageHub_Connected(object sender, EventArgs e)
        {
            _dispatcher.BeginInvoke(new Action(HandleConnected));
        }

        /// <summary>
        /// The timer is not enabled until the check succeeds, so a Connected event that arrives
        /// during the check does nothing.
        /// </summary>
        private void HandleConnected()
        {
            if (_timer == null || (_timer.IsEnabled == false) || (MessageHub.IsRunning == false))
            {
                return;
            }

            try
            {
                MessageHub.SendSubscribe();
            }
            catch (Exception ex)
            {
                FailOnTimer(_timer, ex.Message);
            }
        }

        private void MessageHub_Sync(object sender, ProfileEventArgs e)
        {
            // The timer is captured on the event's thread and compared on the dispatcher, so a
            // sync from an older watch is ignored.
            DispatcherTimer timer = _timer;

            _dispatcher.BeginInvoke(new Action(() =>
            {
                if ((timer == null) || (timer != _timer))
                {
                    return;
                }

                if (timer.IsEnabled == false)
                {
                    return;
                }

                if ((MessageHub.IsRunning == false) || (e.Profile == null))
                {
                    return;
                }

                FailOnTimer(timer);
            }));
        }

        /// <summary>
        /// Kinds other than 48 are dropped before anything is sent to the dispatcher.
        /// </summary>
        private void MessageHub_Emitted(byte kind, Payload data)
        {
            if (kind != 48)
            {
                return;
            }

            DispatcherTimer timer = _timer;

            _dispatcher.BeginInvoke(new Action(() =>
            {
                if ((timer != null) && timer.IsEnabled)
                {
                    FailOnTimer(timer, ErrorText.GetMessage(data));
                }
            }));
        }

        /// <summary>
        /// Only the first caller whose timer matches reaches _reportError. Dispose clears _timer
        /// before the callback runs, so later calls return early.
        /// </summary>
        private void FailOnTimer(DispatcherTimer sender, string error = null)
        {
            if ((_timer == null) || (sender != _timer))
            {
                return;
            }

            Dispose();

            _reportError(error);
        }

        public void Dispose()
        {
            DispatcherTimer timer = _timer;

            if (timer != null)
            {
                timer.Stop();
            }

            _timer = null;

            // UNSUBSCRIBE

            MessageHub.Connected -= MessageHub_Connected;
            MessageHub.Sync -= MessageHub_Sync;
            MessageHub.Emitted -= MessageHub_Emitted;
        }
    }
}

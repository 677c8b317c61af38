/*
 * Controls a Windows service through ServiceController. It starts, stops and restarts the service
 * with polling waits, reads its status, and runs a helper process. The public *Checked and Repair
 * methods go through RunAction, which returns the action's result. On access-denied for a
 * non-administrator, RunAction relaunches this assembly elevated with the reason string as
 * arguments; in other cases it logs and rethrows. Each wait polls every 250 ms for up to 30
 * seconds, and the results are 0 (done) or 1 (still start-pending).
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using rdpguard_ui;

namespace Configuration
{
    internal static class ServiceHelper
    {
        /// <summary>
        /// Limit for a single WaitForServiceStatus call. A stop that first waits out a pending
        /// start can take two such periods. A restart can take three: start wait, stop wait, then
        /// the new start.
        /// </summary>
        private static readonly TimeSpan SERVICE_CONTROL_TIMEOUT = TimeSpan.FromSeconds(30);

        public static int StartServiceChecked()
        {
            return RunAction(() =>
            {
                return StartServiceAndWait();
            }, StringDecoder.Decode(16897));
        }

        public static int StopServiceChecked()
        {
            return RunAction(() =>
            {
                StopServiceAndWait();

                return 0;
            }, StringDecoder.Decode(16828));
        }

        public static int RestartServiceChecked()
        {
            return RunAction(() =>
            {
                StopServiceAndWait();

                return StartServiceAndWait();
            }, StringDecoder.Decode(16730));
        }

        /// <summary>
        /// Launches the helper from the application base directory through the shell;
        /// UseShellExecute is required for Verb to apply. The method then checks the state:
        /// start-pending gives 1, running gives 0, anything else throws.
        /// </summary>
        public static int RepairServiceViaProcess()
        {
            return RunAction(() =>
            {
                string instsrv = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringDecoder.Decode(16477));

                using (Process p = Process.Start(new ProcessStartInfo()
                {
                    FileName = instsrv,
                    Arguments = StringDecoder.Decode(16482),
                    UseShellExecute = true,
                    Verb = StringDecoder.Decode(16396),
                    WindowStyle = ProcessWindowStyle.Hidden
                }))
                {
                    // Here the 0x20000001 exit code is not accepted, so any non-zero exit throws.
                    ValidateProcess(p);
                }

                var result = QueryServiceState();

                if (result.IsStartPending)
                {
                    return 1;
                }

                if (result.IsRunning == false)
                {
                    throw new InvalidOperationException(Strings.Localize(StringDecoder.Decode(16447)));
                }

                return 0;
            }, StringDecoder.Decode(25498));
        }

        /// <summary>
        /// Reading Status on a service that is not installed throws InvalidOperationException,
        /// which maps to Exists false. Other exceptions propagate.
        /// </summary>
        public static ServiceStatusInfo QueryServiceState()
        {
            try
            {
                using (ServiceController sc = new ServiceController(StringDecoder.Decode(17018)))
                {
                    return new ServiceStatusInfo(true, sc.Status);
                }
            }
            catch (InvalidOperationException)
            {
                return new ServiceStatusInfo(false, ServiceControllerStatus.Stopped);
            }
        }

        /// <summary>
        /// Returns null when the service is missing (InvalidOperationException) or cannot be
        /// accessed (Win32Exception). Any other exception still propagates.
        /// </summary>
        public static ServiceControllerStatus? TryGetServiceStatus()
        {
            try
            {
                using (ServiceController sc = new ServiceController(Constants.WTCH_NAME))
                {
                    return sc.Status;
                }
            }
            catch (Exception ex) when (ex is InvalidOperationException) // not installed
            {
                return null;
            }
            catch (Exception ex) when (ex is Win32Exception) // not accessible
            {
                return null;
            }
        }

        /// <summary>
        /// Status is read only once. Example: StopPending waits for Stopped, then Start is called
        /// because the captured status is not StartPending. With StartPending, Start is skipped and
        /// only the wait runs. startPending true makes a slow start return 1 instead of throwing.
        /// </summary>
        public static int StartServiceAndWait()
        {
            using (ServiceController sc = new ServiceController(StringDecoder.Decode(25422)))
            {
                sc.Refresh();

                ServiceControllerStatus status = sc.Status;

                if (status == ServiceControllerStatus.Running)
                {
                    return 0;
                }

                if (status == ServiceControllerStatus.StopPending)
                {
                    WaitForServiceStatus(sc, ServiceControllerStatus.Stopped);
                }

                if (status != ServiceControllerStatus.StartPending)
                {
                    sc.Start();
                }

                return WaitForServiceStatus(sc, ServiceControllerStatus.Running, true);
            }
        }

        /// <summary>
        /// A start-pending service is first waited on until Running and then falls through to Stop.
        /// Running, Paused and other states go straight to Stop.
        /// </summary>
        public static void StopServiceAndWait()
        {
            using (ServiceController sc = new ServiceController(StringDecoder.Decode(25438)))
            {
                sc.Refresh();

                switch (sc.Status)
                {
                    case ServiceControllerStatus.Stopped:
                        return;

                    case ServiceControllerStatus.StopPending:
                        WaitForServiceStatus(sc, ServiceControllerStatus.Stopped);
                        return;

                    case ServiceControllerStatus.StartPending:
                        // startPending is false here, so a start that stays pending past the limit
                        // throws TimeoutException.
                        WaitForServiceStatus(sc, ServiceControllerStatus.Running);

                        break;
                }

                sc.Stop();

                WaitForServiceStatus(sc, ServiceControllerStatus.Stopped);
            }
        }

        /// <summary>
        /// The pending state is derived from the target: Running expects StartPending, and any
        /// other target expects StopPending. Any state other than the target or the pending state
        /// throws at once; for example, seeing Stopped while waiting for Running means the start
        /// failed. The first check runs before any sleep, so a target already reached returns 0
        /// without delay.
        /// </summary>
        private static int WaitForServiceStatus(ServiceController sc, ServiceControllerStatus targetState, bool startPending = false)
        {
            var stopwatch = Stopwatch.StartNew();

            var pending = (targetState == ServiceControllerStatus.Running) ? ServiceControllerStatus.StartPending : ServiceControllerStatus.StopPending;

            while (true)
            {
                sc.Refresh();

                ServiceControllerStatus current = sc.Status;

                if (current == targetState)
                {
                    return 0;
                }

                if (current != pending)
                {
                    throw new InvalidOperationException(Strings.FormatString(Strings.Localize(StringDecoder.Decode(25454)), new object[] { current }));
                }

                // The elapsed time is checked only while still pending. With startPending set, a
                // start still pending after 30 seconds returns 1 instead of throwing.
                if (stopwatch.Elapsed >= SERVICE_CONTROL_TIMEOUT)
                {
                    if (startPending && current == ServiceControllerStatus.StartPending)
                    {
                        return 1;
                    }

                    throw new System.ServiceProcess.TimeoutException(Strings.FormatString(Strings.Localize(StringDecoder.Decode(25462)), new object[] { SERVICE_CONTROL_TIMEOUT.TotalSeconds }));
                }

                Thread.Sleep(250);
            }
        }

        /// <summary>
        /// Waits with no time limit. Exit 0 gives 0. 0x20000001 gives 1 only when allowed. Any
        /// other code throws with the code in the message. Codes above 1 also carry a
        /// Win32Exception built from the code; for example, exit 5 gives inner native code 5, so
        /// GetNativeErrorCode returns 5, while exit 1 returns 0.
        /// </summary>
        private static int ValidateProcess(Process p, bool processExitEqualsNeedContinue = false)
        {
            if (p == null)
            {
                // Process.Start returns null when no new process is started.
                throw new InvalidOperationException(Strings.ResourceText20);
            }

            p.WaitForExit();

            if (p.ExitCode != 0)
            {
                if (processExitEqualsNeedContinue && p.ExitCode == 0x20000001)
                {
                    return 1;
                }

                Win32Exception w32ex = (p.ExitCode > 1) ? new Win32Exception(p.ExitCode) : null;

                throw new InvalidOperationException(Strings.FormatString(Strings.Localize(StringDecoder.Decode(25369)), new object[] { p.ExitCode }) + ((w32ex == null) ? string.Empty : (StringDecoder.Decode(25377) + w32ex.Message)), w32ex);
            }

            return 0;
        }

        /// <summary>
        /// A Win32Exception from Process.Start, such as the user declining the elevation prompt, is
        /// wrapped in InvalidOperationException with the Win32Exception kept as the inner
        /// exception.
        /// </summary>
        private static int RunElevated(string args)
        {
            try
            {
                using (Process p = Process.Start(new ProcessStartInfo()
                {
                    FileName = Assembly.GetExecutingAssembly().Location,
                    Arguments = args,
                    UseShellExecute = true,
                    Verb = StringDecoder.Decode(25383),
                    WindowStyle = ProcessWindowStyle.Hidden
                }))
                {
                    // Exit code 0x20000001 is accepted as 1 only for two specific argument
                    // strings.
                    return ValidateProcess(p, (args == StringDecoder.Decode(25401)) || (args == StringDecoder.Decode(25392)));
                }
            }
            catch (Win32Exception ex)
            {
                throw new InvalidOperationException(Strings.ResourceText20, ex);
            }
        }

        /// <summary>
        /// The elevation retry is skipped for one particular reason string. When it does happen,
        /// its result is returned directly. An exception from RunElevated leaves this catch without
        /// being logged.
        /// </summary>
        private static int RunAction(Func<int> action, string reason)
        {
            var startTime = DateTime.UtcNow;

            var s = Stopwatch.StartNew();

            try
            {
                return action();
            }
            catch (Exception ex)
            {
                var winError = GetNativeErrorCode(ex);

                if (reason != StringDecoder.Decode(25491))
                {
                    // ERROR_ACCESS_DENIED
                    if (winError == 5)
                    {
                        if (Privileges.IsAdministrator == false)
                        {
                            return RunElevated(reason);
                        }
                    }
                }

                // ERROR_CANCELLED
                if (winError != 1223)
                {
                    LogFailure(ex, reason, startTime, s.Elapsed);
                }

                throw;
            }
        }

        /// <summary>
        /// Follows InnerException links and returns the first Win32Exception's code. For example,
        /// an InvalidOperationException wrapping Win32Exception(5) returns 5. It returns 0 when
        /// there is no Win32Exception.
        /// </summary>
        public static int GetNativeErrorCode(Exception ex)
        {
            Exception current = ex;

            while (current != null)
            {
                if (current is Win32Exception w32ex)
                {
                    return w32ex.NativeErrorCode;
                }

                current = current.InnerException;
            }

            return 0;
        }

        /// <summary>
        /// A failure while building the report replaces the report with that failure's message. A
        /// failure while logging sends both exceptions to debug output, so neither step lets an
        /// exception escape.
        /// </summary>
        public static void LogFailure(Exception ex, string reason, DateTime startTime, TimeSpan timeElapsed)
        {
            string systemState;

            try
            {
                systemState = DiagnosticReport.BuildReport(reason, startTime, timeElapsed);
            }
            catch (Exception e)
            {
                systemState = StringDecoder.Decode(25512) + e.Message;
            }

            try
            {
                Logger.Log(systemState + StringDecoder.Decode(32659) + ex.Message, ex);
            }
            catch (Exception ex2)
            {
                Diagnostics2.OutputDebugString(ex);
                Diagnostics2.OutputDebugString(ex2);
            }
        }
    }
}

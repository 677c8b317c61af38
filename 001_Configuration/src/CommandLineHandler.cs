/*
 * Treats the first command-line argument as one of three service tasks: start only, stop only, or
 * stop then start. It returns false when there is no argument or no match. Otherwise it runs the
 * task, turns any failure into an exit code, and returns true.
 */
using System;
using System.Diagnostics;

namespace Configuration
{
    internal static class CommandLineHandler
    {
        public static bool HandleArguments(string[] args, out int exitCode)
        {
            exitCode = 0;

            if ((args == null) || (args.Length < 1))
            {
                return false;
            }

            string task = args[0];

            if ((task != StringDecoder.Decode(32685)) && (task != StringDecoder.Decode(32676)) && (task != StringDecoder.Decode(32702)))
            {
                return false;
            }

            DateTime creationTime = DateTime.UtcNow;
            var taskFinished = Stopwatch.StartNew();

            try
            {
                if ((task == StringDecoder.Decode(32676)) || (task == StringDecoder.Decode(32702)))
                {
                    ServiceHelper.StopServiceAndWait();
                }

                if ((task == StringDecoder.Decode(32685)) || (task == StringDecoder.Decode(32702)))
                {
                    // A result of 1 means the service was still start-pending when the wait ran
                    // out. 0x20000001 is the exit code that ValidateProcess can accept as 1.
                    if (ServiceHelper.StartServiceAndWait() == 1)
                    {
                        exitCode = 0x20000001;
                    }
                }
            }
            catch (Exception ex)
            {
                // The code comes from the first Win32Exception in the inner-exception chain. A
                // timeout without a native code becomes 1460, and any other failure becomes 1.
                exitCode = ServiceHelper.GetNativeErrorCode(ex);

                if (exitCode == 0)
                {
                    exitCode = (ex is System.ServiceProcess.TimeoutException) ? 1460 : 1;  // 1460 == "Timeout";
                }

                ServiceHelper.LogFailure(ex, task, creationTime, taskFinished.Elapsed);
            }

            return true;
        }
    }
}

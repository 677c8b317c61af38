/*
 * Static front door for UI logging. The static constructor creates a single LogFile in a Logs
 * folder under the user's local application data. Log masks quoted text in the details before
 * writing. GetDiagnostics builds a one-line report of versions, environment and the recent log
 * text. Flush forces out any pending duplicate count.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Configuration
{
    /// <summary>
    /// Static entry point for UI logging. Failures are deliberately silent:
    /// logging must never throw into the UI.
    /// </summary>
    internal static class Logger
    {
        private static readonly LogFile logFile;

        static Logger()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"RDPGuard\Logs");
            Logger.logFile = new LogFile(path);
        }

        public static void Log(string message, Exception exception)
        {
            try
            {
                // A null exception throws here and is caught, so nothing is logged.
                Log(message, exception.ToString());
            }
            catch
            {
            }
        }

        public static void Log(string message, string details)
        {
            try
            {
                // The entry's showMessageBox field records MessageHub.IsRunning, not a caller
                // choice.
                logFile.WriteEntry(message, Sanitize(details), MessageHub.IsRunning);
            }
            catch
            {
            }
        }

        public static string Sanitize(string details)
        {
            try
            {
                return passwordRegex.Replace(secretRegex.Replace(details ?? string.Empty, @"********"), @"Password = ""********""");
            }
            catch
            {
                return @"COULD NOT MASK SENSITIVE INFORMATIONS.";
            }
        }

        public static string GetDiagnostics()
        {
            try
            {
                // Fields are "; "-separated name = value pairs stamped with UTC time. Activity
                // comes last because it carries the full log tails from ReadLog.
                return @"Generation Time = " + string.Format("{0:yyyy-M-d HH:mm:ss.fffffff}", DateTime.UtcNow)
                    + @"; UIVersion = " + Version.CultureProtection
                    + @"; EngineVersion = " + Version.LongProtection
                    + @"; OS = " + string.Format(@"{0}", Environment.OSVersion)
                    + string.Format(@"; Framework = {0}", Environment.Version)
                    + @"; Process = " + typeof(ListParser).Assembly.Location
                    + @"; GUIAssembly = " + string.Format(@"{0}", MessageHub.IsRunning)
                    + @"; Activity = " + logFile.ReadLog();
            }
            catch
            {
                // Returned if any part fails, so callers always get text.
                return @"Could not created debug information";
            }
        }

        public static void Flush()
        {
            logFile.Flush();
        }

        private static readonly Regex passwordRegex = new Regex(
            @"Password\s*=\s*""[^""]*""",
            RegexOptions.IgnoreCase
        );

        private static readonly Regex secretRegex = new Regex(
            @"""[^""]*""",
            RegexOptions.IgnoreCase
        );
    }
}

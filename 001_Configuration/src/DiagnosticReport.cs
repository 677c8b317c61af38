using System;
using System.Text;

namespace Configuration
{
    /// <summary>
    /// State of the machine attached to a failed service action and to support requests.
    /// </summary>
    internal static class DiagnosticReport
    {
        public static string BuildReport(string reason, DateTime? startTime, TimeSpan elapsed)
        {
            var builder = new StringBuilder();
            builder.Append("Reason = ").Append(reason);
            if (startTime.HasValue)
                builder.Append("; Start = ").Append(startTime.Value.ToString("o"));
            builder.Append("; Elapsed = ").Append(elapsed);
            ServiceStatusInfo status = ServiceHelper.QueryServiceState();
            builder.Append("; Service = ").Append(status.Exists ? status.Status.ToString() : "-");
            builder.Append("; Administrator = ").Append(Privileges.IsAdministrator);
            builder.Append("; OS = ").Append(Environment.OSVersion);
            return builder.ToString();
        }
    }
}

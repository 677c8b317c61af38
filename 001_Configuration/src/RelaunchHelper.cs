using System;
using System.Diagnostics;
using System.Globalization;

namespace Configuration
{
	/// <summary>
	/// Provides a tool for re-starting the application
	/// </summary>
	internal static class RelaunchHelper
	{
		/// <summary>
		/// Gets an instance of <see cref="ProcessStartInfo"/> initialized for starting a similar application
		/// </summary>
		public static ProcessStartInfo BuildRelaunchStartInfo(bool asAdmin, GridColumn mode = GridColumn.Address, int count = 0)
		{
			ProcessStartInfo p = new ProcessStartInfo(typeof(ListParser).Assembly.Location);
			// The argument order must match AreValidLaunchParameters: PID key, parent PID, mode,
			// count.
			p.Arguments = GlobalConstants.LaunchParameters.ParentProcessPIDKey + GlobalConstants.LaunchParameters.RestartStrategyKey + Process.GetCurrentProcess().Id.ToString() + GlobalConstants.LaunchParameters.RestartStrategyKey + ((int)mode).ToString(CultureInfo.InvariantCulture) + GlobalConstants.LaunchParameters.RestartStrategyKey + count.ToString(CultureInfo.InvariantCulture);
			// Verb, such as run-as-admin, only takes effect with shell execute.
			p.UseShellExecute = true;
			p.Verb = (asAdmin ? GlobalConstants.Verbs.RunAsAdmin : string.Empty);
			return p;
		}

		/// <summary>
		/// Analizes <paramref name="args"/> in order to get the restart strategy from it
		/// </summary>
		/// <param name="args">The command line arguments</param>
		/// <returns>The restart strategy</returns>
		public static GridColumn GetRelaunchMode(string[] args)
		{
			int id;
			if (!AreValidLaunchParameters(args, out id))
				return GridColumn.Address;

			// args[2] was already checked to be digits in 0..9, so parsing cannot fail.
			return (GridColumn)int.Parse(args[2], CultureInfo.InvariantCulture);
		}

		public static int GetRelaunchCount(string[] args)
		{
			int id;
			if (!AreValidLaunchParameters(args, out id))
				return 0;

			return int.Parse(args[3], CultureInfo.InvariantCulture);
		}
		
		public static void WaitForParentExit(string[] args)
		{
			int id;
			if (!AreValidLaunchParameters(args, out id))
				return;


			try
			{
				// GetProcessById throws ArgumentException when no process has that id.
				using (Process process = Process.GetProcessById(id))
				{
					// Waits at most 30 seconds. If the parent is still running after that, startup
					// continues anyway.
					process.WaitForExit(30000);
				}
			}
			catch (ArgumentException)
			{
				// Parent process already ended, do nothing
			}
		}

		private static bool AreValidLaunchParameters(string[] args, out int parentPID)
		{
			parentPID = 0;

			// Anything other than exactly four arguments counts as a normal launch: mode Address,
			// count 0, no wait.
			if (null == args || 4 != args.Length)
				return false;

			int mode;
			int count;
			if (GlobalConstants.LaunchParameters.ParentProcessPIDKey != args[0] || // First key must be the parent PID key
				!int.TryParse(args[2], NumberStyles.None, CultureInfo.InvariantCulture, out mode) || // The restart strategy must be a valid interger
				0 > mode ||
				9 < mode ||
				!int.TryParse(args[3], NumberStyles.None, CultureInfo.InvariantCulture, out count))
				return false;

			// The PID uses default number styles, so a sign is allowed here. The positive check
			// rejects zero and negatives.
			return int.TryParse(args[1], out parentPID) && parentPID > 0;
		}
	}
}

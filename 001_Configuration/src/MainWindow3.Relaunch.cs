using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;

namespace Configuration
{
	internal sealed partial class MainWindow3
	{
		/// <summary>
		/// Starts this program again, elevated when asAdmin is set, to run the action mode with
		/// code once this instance has exited; the new instance waits for this one. Nothing happens
		/// when the user declines the elevation.
		/// </summary>
		internal void ShowAdministratorPrompt(bool asAdmin, GridColumn mode, int code)
		{
			try
			{
				using (Process.Start(RelaunchHelper.BuildRelaunchStartInfo(asAdmin, mode, code)))
				{
				}
			}
			catch (Win32Exception ex) when (ex.NativeErrorCode == 1223)
			{
				return;
			}
			exitRequested = true;
			Application.Current.Shutdown();
		}
	}
}

using System;
using System.Windows;

namespace Configuration
{
    /// <summary>
    /// Last line for errors nobody caught: they are logged and shown to the user.
    /// </summary>
    internal static class ErrorReporter
    {
        private static string Caption => typeof(ErrorReporter).Assembly.GetName().Name;

        public static void Register()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => Report(e.ExceptionObject as Exception, null);
            if (Application.Current != null)
                Application.Current.DispatcherUnhandledException += (sender, e) =>
                {
                    Report(e.Exception, null);
                    e.Handled = true;
                };
        }

        public static void Report(Exception ex, Window owner)
        {
            if (ex == null)
                return;
            Logger.Log(ex.Message, ex);
            try
            {
                if (owner != null)
                    MessageBox.Show(owner, ex.Message, Caption, MessageBoxButton.OK, MessageBoxImage.Error);
                else
                    MessageBox.Show(ex.Message, Caption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception)
            {
            }
        }
    }
}

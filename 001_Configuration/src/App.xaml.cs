using System;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;

namespace Configuration
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	internal sealed class ListParser : Application
	{
		private bool isComponentInitialized;

		public ListParser()
			: base()
		{
			MessageHub.Logged += Logger.Log;
			ErrorReporter.Register();
		}

		/// <summary>
		/// Application Entry Point.
		/// </summary>
		[System.STAThreadAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "9.0.14.0")]
		public static void Main()
		{
			ListParser app = new ListParser();
			app.InitializeComponent();
			app.Run();
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			MainWindow3 mainWin;
			ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
			try
			{
				RelaunchHelper.WaitForParentExit(e.Args);
				int result;
				// These methods run logic that will lead the application to /possibly/ quit.  If the application is to close, we want to do it prior to the application being 'live'.
				if (CommandLineHandler.HandleArguments(e.Args, out result))
				{
					Shutdown(result);
					return;
				}
				else if (!SingleInstance.TryAcquire())
				{
					SingleInstance.ActivateExisting();
					Shutdown();
					return;
				}

				CultureHelper.ApplyCulture();

				base.OnStartup(e);
				SessionEvents.Initialize();
				Microsoft.Win32.SystemEvents.UserPreferenceChanged += new Microsoft.Win32.UserPreferenceChangedEventHandler(OnUserPreferenceChanged);

				MainWindow = mainWin = new MainWindow3();
				MainWindow.Show();
				ShutdownMode = System.Windows.ShutdownMode.OnLastWindowClose;
				Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (Action)delegate()
				{
					mainWin.ExecuteAction(RelaunchHelper.GetRelaunchMode(e.Args), RelaunchHelper.GetRelaunchCount(e.Args));
				});
			}
			catch(Exception ex)
			{
				ErrorReporter.Report(ex, null);
				Shutdown(1);
			}
		}

		protected override void OnExit(ExitEventArgs e)
		{
			MessageHub.Logged -= Logger.Log;
			Logger.Flush();
			Microsoft.Win32.SystemEvents.UserPreferenceChanged -= new Microsoft.Win32.UserPreferenceChangedEventHandler(OnUserPreferenceChanged);
			SingleInstance.Release();

			base.OnExit(e);
		}

		private void OnUserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
		{
			if (UserPreferenceCategory.Color == e.Category || UserPreferenceCategory.General == e.Category || UserPreferenceCategory.VisualStyle == e.Category)
				if (SessionEvents.AutoThemeEnabled)
					this.Dispatcher.BeginInvoke(new Action(SessionEvents.RefreshColorTheme));
		}

#region "GeneratedCode"
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "9.0.14.0")]
		public void InitializeComponent()
		{
			if (isComponentInitialized)
			{
				return;
			}
			isComponentInitialized = true;
			System.Uri resourceLocater = new System.Uri("/RdpGuard;component/app.xaml", System.UriKind.Relative);
			System.Windows.Application.LoadComponent(this, resourceLocater);
		}
#endregion
	}
}

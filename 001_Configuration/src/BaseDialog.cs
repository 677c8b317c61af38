/*
 * Provides a WPF window base for the configuration dialogs, wiring shared behaviour in its
 * constructor: routed hyperlink clicks, one-time placement tracking, session state and closing
 * with a result. Session state is applied once the native window exists and again on each
 * SessionEvents.Changed, until Closed removes that static subscription. Derived dialogs override
 * Subtitle to opt into placement tracking and NavigationUrl to choose the link target. They call
 * the protected helpers from their own handlers.
 */
namespace Configuration
{
   internal class BaseDialog : System.Windows.Window
   {
      /// <summary>
      /// Guards TrackPlacementOnce so placement is registered at most once per window.
      /// </summary>
      private System.Boolean placementTracked;

      public BaseDialog()
      {
         AttachHandlers();
      }
      protected virtual System.String Subtitle => null;

      private void AttachHandlers()
      {
         // Registering the routed Hyperlink.ClickEvent on the window catches clicks from any
         // hyperlink in its content, because the event bubbles up to here.
         this.AddHandler( System.Windows.Documents.Hyperlink.ClickEvent, new System.Windows.RoutedEventHandler( OnHyperlinkClick ) );
         this.Initialized += new System.EventHandler( OnDialogInitialized );
         this.SourceInitialized += new System.EventHandler( ApplySessionState );
         // The static event's delegate holds this window, so OnDialogClosed must detach it or
         // closed dialogs keep getting updates and stay reachable.
         SessionEvents.Changed += new System.EventHandler( ApplySessionState );
         this.Closed += new System.EventHandler( OnDialogClosed );
      }
      private void TrackPlacementOnce()
      {
         // The base Subtitle is null, so dialogs that do not override it are never tracked; the
         // subtitle is handed over as a method rather than as a fixed string.
         if( !placementTracked && !string.IsNullOrEmpty( Subtitle ) )
         {
            placementTracked = true;
            WindowPlacement.TrackPlacement( this, GetSubtitle );
         }
      }
      protected void FitToElement( System.Windows.FrameworkElement a )
      {
         // A minimized, maximized or not yet loaded window would give heights that do not match
         // normal layout, so nothing changes then.
         if( !this.IsLoaded || System.Windows.WindowState.Normal != this.WindowState )
            return;

         var bcd = a.Margin;
         System.Double de, f;
         de = a.ActualWidth + bcd.Left + bcd.Right;
         // Measuring at the element's current width with unbounded height makes DesiredSize.Height
         // the height the content needs at that width, margins included.
         a.Measure( new System.Windows.Size( de, System.Double.PositiveInfinity ) ); // Mathematically compute sizing without commiting it.
         // f is the rest of the window: window 400, element 300 and margins 5 and 5 give 90, so a
         // desired height of 312.4 yields MinHeight 403, or MaxHeight if smaller.
         f = this.ActualHeight - a.ActualHeight - bcd.Top -// bottom sizes of Window and FrameworkElement
             bcd.Bottom;
         base.MinHeight = System.Math.Min( this.MaxHeight, System.Math.Ceiling( a.DesiredSize.Height + f ) ); // Round up to a whole pixel.
      }
      protected void RunOnUiThread( System.Action a )
      {
         if( this.Dispatcher.CheckAccess() )
            a();
         else
            this.Dispatcher.BeginInvoke( a );
      }
      protected void CloseWithResult( System.Boolean a )
      {
         this.DialogResult = a;
         base.Close();
      }
      protected System.Boolean TryOpenHelp( GridColumn a = GridColumn.Address, System.Int32 b = 0 )
      {
         // Administrators get true at once; for others the main window, if it is a MainWindow3,
         // shows its administrator prompt for the given column and index, and the result is false.
         if( Privileges.IsAdministrator )
            return true;

         MainWindow3 bc = System.Windows.Application.Current.MainWindow as MainWindow3;
         if( bc != null )
            bc.ShowAdministratorPrompt( true, a, b );
         return false;
      }
      protected void OpenLink( System.String a )
      {
         try
         {
            // Adds the current culture name as a query parameter; UseShellExecute lets the shell
            // open the URL with its default handler.
            var b = new System.Diagnostics.ProcessStartInfo( UrlQueryBuilder.AppendQueryParameter( a, CultureHelper.CurrentCulture.Name ) );
            b.UseShellExecute = true;
            System.Diagnostics.Process.Start( b );
         }
         catch( System.Exception c )
         {
            System.Windows.MessageBox.Show( this, rdpguard_ui.Strings.FormatString( rdpguard_ui.Strings.ResourceText49, c.Message ), this.Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation );
         }
      }
      internal void BringToFront()
      {
         if( !this.IsVisible )
            Show();
         if( System.Windows.WindowState.Minimized == this.WindowState )
            this.WindowState = System.Windows.WindowState.Normal;
         base.Activate();
      }
      protected virtual System.String NavigationUrl => ResourceKeys.HelpUrl;

      void OnHyperlinkClick( object _, System.Windows.RoutedEventArgs a )
      {
         // Only the hyperlink with this exact name opens NavigationUrl, and marking it handled
         // stops further routing; other hyperlinks pass through.
         if( a.Source is System.Windows.Documents.Hyperlink b && StringDecoder.Decode(22762) == b.Name )
         {
            OpenLink( NavigationUrl );
            a.Handled = true;
         }
      }

      void OnDialogInitialized( object _, System.EventArgs __ ) =>
            TrackPlacementOnce();
      void ApplySessionState( object _, System.EventArgs __ ) =>
         WindowHelper.Apply( this, SessionEvents.Current );

      void OnDialogClosed( object _, System.EventArgs __ ) =>
         SessionEvents.Changed -= ApplySessionState;

      string GetSubtitle() =>
         Subtitle;
   }
}

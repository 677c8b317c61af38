/*
 * Edits ProtectionSettings: the constructor copies the settings into three port lists, four check
 * boxes and two radio buttons, and SaveSettings copies them back into an object the caller passes
 * in. OK is enabled only while every port list has an active selection, which is rechecked on each
 * list change. The window height is clamped to its monitor's working area when the native window
 * is created, on load and on each height change. Switching tabs makes the window refit its height
 * to the content.
 */
using rdpguard.lib;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Interop;
using WWF = System.Windows.Forms;

namespace Configuration
{
   sealed partial class OptionsDialog : BaseDialog
   {
      protected override String Subtitle => StringDecoder.Decode(22498);

      protected override String NavigationUrl => ResourceKeys.Labels.OptionsHelpUrl;

      /// <summary>
      /// Writes into the given object rather than returning a new one; any state other than the
      /// latest radio being checked maps to Lite.
      /// </summary>
      public void SaveSettings( ProtectionSettings b )
      {
         b.TcpPorts = PrimaryPortList.Selection;
         b.UdpPorts = SelectedPortList.Selection;
         b.IgnoredPorts = ExcludedPortList.Selection;
         b.CheckUpdates = OptionOneCheck.IsChecked.GetValueOrDefault();
         b.CheckGeoDb = OptionTwoCheck.IsChecked.GetValueOrDefault();
         b.NotifyOnBlock = OptionThreeCheck.IsChecked.GetValueOrDefault();
         b.LogEvents = OptionFourCheck.IsChecked.GetValueOrDefault();
         b.GeoIpDbVersion = LatestVersionRadio.IsChecked.GetValueOrDefault() ? GeoIPDBVersion.Max : GeoIPDBVersion.Lite;
      }

      public OptionsDialog( ProtectionSettings b )
      {
         InitializeComponent();
         //
         // Set
         //
         SelectedPortList.SetAvailableModes( new PortsMode[] { PortsMode.AllPorts, PortsMode.SelectedOnly } );
         ExcludedPortList.SetAvailableModes( new PortsMode[] { PortsMode.AllPorts, PortsMode.AllExceptSelected } );
         PrimaryPortList.Selection = b.TcpPorts;
         SelectedPortList.Selection = b.UdpPorts;
         ExcludedPortList.Selection = b.IgnoredPorts;
         OptionOneCheck.IsChecked = b.CheckUpdates;
         OptionTwoCheck.IsChecked = b.CheckGeoDb;
         OptionThreeCheck.IsChecked = b.NotifyOnBlock;
         OptionFourCheck.IsChecked = b.LogEvents;
         OlderVersionRadio.IsChecked = !( GeoIPDBVersion.Max == b.GeoIpDbVersion );
         LatestVersionRadio.IsChecked = GeoIPDBVersion.Max == b.GeoIpDbVersion;
         // The latest version cannot be chosen on Windows 7, though a stored Max value still shows
         // as selected.
         LatestVersionRadio.IsEnabled = !OsVersion.IsWindows7;
         // Run once here so OK reflects the loaded selections before any change event fires.
         dlgInputControlChecker();
         AttachHandlers();
      }

      void AttachHandlers()
      {
         SourceInitialized += new EventHandler( dlgOnSourceInitialized );
         Loaded += new RoutedEventHandler( dlgOnLoaded );
         SizeChanged += new SizeChangedEventHandler( dlgSizeChangedByUI );
         PageTabs.SelectionChanged += new SelectionChangedEventHandler( dlgCloseUp );
         PrimaryPortList.SelectionChanged += new EventHandler( dlgOnPrimaryPortsChanged );
         SelectedPortList.SelectionChanged += new EventHandler( dlgOnSelectedPortsChanged );
         ExcludedPortList.SelectionChanged += new EventHandler( dlgOnExcludedPortsChanged );
         OkButton.Click += new RoutedEventHandler( dlgOnOkClicked );
      }

      void dlgOnSourceInitialized( Object _, EventArgs __ ) =>
         dlgHideMinOrMaximizeButton();
      void dlgOnLoaded( Object _, RoutedEventArgs __ ) =>
         dlgHideMinOrMaximizeButton();
      void dlgSizeChangedByUI( Object _, SizeChangedEventArgs __ )
      {
         // Width-only changes cannot push the window past the screen vertically, so only height
         // changes clamp it again.
         if( __.HeightChanged )
            dlgHideMinOrMaximizeButton();
      }
      void dlgCloseUp( Object _, SelectionChangedEventArgs __ )
      {
         // SelectionChanged also bubbles from selectors inside the tabs; only a change of the tab
         // control itself refits the height to the new page.
         if( __.OriginalSource == PageTabs )
            SizeToContent = SizeToContent.Height;
      }

      void dlgOnPrimaryPortsChanged( Object _, EventArgs __ ) =>
         dlgInputControlChecker();
      void dlgOnSelectedPortsChanged( Object _, EventArgs __ ) =>
         dlgInputControlChecker();
      void dlgOnExcludedPortsChanged( Object _, EventArgs __ ) =>
         dlgInputControlChecker();
      void dlgOnOkClicked( Object _, RoutedEventArgs __ ) =>
         CloseWithResult( true );

      void dlgInputControlChecker()
      {
         OkButton.IsEnabled = PrimaryPortList.Selection.IsActive &&
                SelectedPortList.Selection.IsActive &&
                ExcludedPortList.Selection.IsActive;
      }
      void dlgHideMinOrMaximizeButton()
      {
         // Only a normal window is clamped; maximized or minimized sizes are left to the system.
         if( WindowState != WindowState.Normal )
            return;

         var a = PresentationSource.FromVisual( this ) as HwndSource;
         // Before the native window exists there is no HwndSource and so no monitor to measure.
         if( a is null )
            return;

         var b = WWF.Screen.FromHandle( a.Handle ).WorkingArea;

         // Screen bounds are in device pixels; TransformFromDevice converts them to WPF units, so
         // a 1080-pixel working area at 150% scaling becomes 720.
         Matrix bcd = a.CompositionTarget.TransformFromDevice;

         Rect x = new Rect( bcd.Transform( new Point( b.Left, b.Top ) ),
                           bcd.Transform( new Point( b.Right, b.Bottom ) ) );
         //
         // Size
         //
         MaxHeight = x.Height;
         // Keeps MinHeight from exceeding the new MaxHeight, since a larger MinHeight would
         // override it.
         MinHeight = Math.Min( MinHeight, MaxHeight );
         //
         // Position
         //
         if( IsLoaded )
            Top = Math.Max( x.Top, Math.Min( Top, x.Bottom - ActualHeight ) );
      }
   }
}

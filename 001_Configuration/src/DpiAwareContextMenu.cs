/*
 * Renders the images of its ScalableMenuItem entries at a size matching the DPI of the menu's own
 * window, each time the menu is about to open and again once it has opened. Opening redraws every
 * scalable image. Opened redraws only images whose width no longer fits. The DPI comes from
 * GetDpiForWindow, or from the control's graphics DpiX when that call returns zero or is missing.
 * Failures are logged rather than thrown, so the menu still opens.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;

namespace Configuration
{
    // Rescales menu item images to the window's DPI whenever the menu opens
    internal sealed class DpiAwareContextMenu : ContextMenuStrip
    {
        /// <summary>
        /// Write-only property that swaps the whole item list: the current items are cleared, then
        /// the given array is added in order.
        /// </summary>
        public ToolStripItem[] ReplaceItems
        {
            set
            {
                Items.Clear();
                Items.AddRange(value);
            }
        }

        protected override void OnOpening(CancelEventArgs e)
        {
            // Forced redraw, because the window may have moved to another monitor since the last
            // opening.
            RescaleImages(true);
            base.OnOpening(e);
        }

        protected override void OnOpened(EventArgs e)
        {
            // Unforced pass; only items whose bitmap width differs from the newly read DPI are
            // redrawn.
            RescaleImages(false);
            base.OnOpened(e);
        }

        private void RescaleImages(bool force)
        {
            try
            {
                var dpi = GetDpi();
                foreach (var item in Items.OfType<ScalableMenuItem>())
                {
                    item.RescaleImage(dpi, force);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(StringDecoder.dna(11572), ex);
            }
        }

        private double GetDpi()
        {
            double result;
            // When user32 lacks this export, EntryPointNotFoundException is swallowed so the
            // graphics fallback below runs.
            try
            {
                var windowDpi = GetDpiForWindow(Handle);
                if (windowDpi > 0)
                {
                    result = windowDpi;
                    return result;
                }
            }
            catch (EntryPointNotFoundException)
            {
            }
            using (var graphics = CreateGraphics())
            {
                result = graphics.DpiX;
            }
            return result;
        }

        [DllImport("user32.dll")]
        private static extern uint GetDpiForWindow(IntPtr hwnd);
    }
}

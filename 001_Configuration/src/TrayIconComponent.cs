/*
 * Wraps a NotifyIcon, passing through its tooltip text, context menu and visibility, and owns a
 * resized copy of any icon assigned to it. Setting Icon makes a copy at the small-icon size and
 * hands it to the NotifyIcon. The previous copy is disposed only after that succeeds. The caller
 * keeps ownership of the icon it passed in. Only left-button clicks are raised through the
 * MouseClick field.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Configuration
{
    // Simplifies complex notification tray icon creation and disposal
    internal sealed class TrayIconComponent : Component
    {
        public Icon Icon
        {
            set
            {
                // A null value clears the tray icon. Otherwise a separate copy is made, so later
                // disposal never touches the caller's icon.
                var newIcon = value == null ? null : new Icon(value, SystemInformation.SmallIconSize);
                try
                {
                    notifyIcon.Icon = newIcon;
                }
                catch
                {
                    // If assignment fails, the new copy is freed and currentIcon still holds the
                    // old one.
                    newIcon?.Dispose();
                    throw;
                }
                currentIcon?.Dispose();
                currentIcon = newIcon;
            }
        }

        public string Text
        {
            get
            {
                return notifyIcon.Text;
            }
            set
            {
                notifyIcon.Text = value;
            }
        }

        public ContextMenuStrip ContextMenu
        {
            get
            {
                return notifyIcon.ContextMenuStrip;
            }
            set
            {
                notifyIcon.ContextMenuStrip = value;
            }
        }

        public bool Visible
        {
            set
            {
                notifyIcon.Visible = value;
            }
        }

        public MouseEventHandler MouseClick;
        private readonly NotifyIcon notifyIcon = new NotifyIcon();
        private Icon currentIcon;

        public TrayIconComponent()
        {
            notifyIcon.MouseClick += new MouseEventHandler(OnNotifyIconMouseClick);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The NotifyIcon is disposed before the icon copy it may still display.
                notifyIcon.Dispose();
                currentIcon?.Dispose();
            }
            base.Dispose(disposing);
        }

        private void OnNotifyIconMouseClick(object sender, MouseEventArgs e)
        {
            // Clicks with any button other than the left are ignored.
            if (MouseButtons.Left != e.Button)
            {
                return;
            }
            MouseClick?.Invoke(this, e);
        }
    }
}

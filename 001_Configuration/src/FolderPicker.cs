using System;
using System.Windows.Forms;

namespace Configuration
{
    /// <summary>
    /// Folder selection dialog. FileNames holds the chosen folder after ShowFolderDialog returns
    /// true; the standard folder dialog picks one folder even when AllowMultiselect is set.
    /// </summary>
    internal sealed class FolderPicker
    {
        public string InitialDirectory;

        public bool AllowMultiselect;

        public string[] FileNames { get; private set; } = Array.Empty<string>();

        public bool ShowFolderDialog(IntPtr owner)
        {
            using (var dialog = new FolderBrowserDialog { SelectedPath = InitialDirectory ?? string.Empty })
            {
                if (dialog.ShowDialog(new OwnerWindow(owner)) != DialogResult.OK)
                    return false;
                FileNames = new[] { dialog.SelectedPath };
                return true;
            }
        }

        private sealed class OwnerWindow : IWin32Window
        {
            public OwnerWindow(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; }
        }
    }
}

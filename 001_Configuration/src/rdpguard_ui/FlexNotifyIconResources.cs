/*
 * Provides the tray icon and two bitmaps from resources embedded in the same assembly. The icon is
 * read from a manifest resource stream at the small system icon size. Both bitmaps are looked up
 * through one shared ResourceManager using the invariant culture.
 */
using System.Linq;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace rdpguard_ui
{
    internal static class FlexNotifyIconResources
    {
        /// <summary> 
        /// Returns the icon from assembly.
        /// </summary>
        public static Icon GetIcon()
        {
            // Get the assembly that holds this type.
            Assembly currentAssembly = typeof(FlexNotifyIconResources).Assembly;

            // GetManifestResourceStream returns null when no manifest resource matches the name,
            // and the using block disposes the stream once the icon has been built.
            using (Stream iconStream = currentAssembly.GetManifestResourceStream(DotNetCodeDecrypt.P.l("MjB1ah42dWFlfh8gfmZ9fSp5aGZvemZ6YC9/Zi56ZmA=")))
            {
                // Passing SmallIconSize makes the Icon constructor pick the image closest to that
                // size from a multi-size icon.
                return new Icon(iconStream, System.Windows.Forms.SystemInformation.SmallIconSize);
            }
        }

        /// <summary>
        ///   Returns a resource image (System.Drawing.Bitmap) from the resource table.
        /// </summary>
        public static System.Drawing.Bitmap PrimaryBitmap
        {
            get
            {
                // Using the invariant culture skips culture-specific satellite resources. A
                // missing entry gives null, and the cast throws if the stored object is not a
                // Bitmap.
                return ((System.Drawing.Bitmap)resMgr.GetObject(DotNetCodeDecrypt.P.l("NDppbi1oPzkwITMgPg=="), System
                            .Globalization.CultureInfo.InvariantCulture));
            }
        }

        public static System.Drawing.Bitmap SecondaryBitmap
        {
            get
            {
                return ((System.Drawing.Bitmap)resMgr.GetObject(DotNetCodeDecrypt.P.l("Yy9tbi9obj8yPmQvITAgJyA/KiY="), System
                            .Globalization.CultureInfo.InvariantCulture));
            }
        }
        /// <summary>
        /// A static readonly field is set before its first read, so both bitmap properties share
        /// this one manager and its cached resource sets.
        /// </summary>
        private static readonly System.Resources.ResourceManager resMgr = new System.Resources.ResourceManager(DotNetCodeDecrypt.P.l("OGNrZ39mbGx3KiEzfiNrKiY6KjM8"), typeof(FlexNotifyIconResources).Assembly);
    }
}

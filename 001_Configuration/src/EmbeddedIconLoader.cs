/*
 * Loads an icon stored as a manifest resource of this assembly, choosing the image nearest the
 * system small-icon size.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Configuration
{
    internal static class EmbeddedIconLoader
    {
        public static Icon LoadEmbeddedIcon()
        {
            using (var stream = typeof(EmbeddedIconLoader).Assembly.GetManifestResourceStream(StringDecoder.dna(11506)))
            {
                return new Icon(stream, SystemInformation.SmallIconSize);
            }
        }
    }
}

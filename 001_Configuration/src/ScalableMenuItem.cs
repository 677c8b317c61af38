/*
 * Menu item that keeps a WPF ImageSource and rasterizes it into a WinForms bitmap of 16 logical
 * pixels at a given DPI. Image scaling is switched off so the bitmap shows at its own pixel size.
 * The item owns its current Image and disposes it when the image is replaced and when the item is
 * disposed. Clicks run the ClickHandler field before base click handling.
 */
using System;
using System.Windows.Forms;

namespace Configuration
{
    internal sealed class ScalableMenuItem : ToolStripMenuItem
    {
        readonly System.Windows.Media.ImageSource imageSource;
        public EventHandler ClickHandler;

        public ScalableMenuItem(System.Windows.Media.ImageSource source) : base()
        {
            imageSource = source;
            ImageScaling = ToolStripItemImageScaling.None;
        }

        public void RescaleImage(double dpi, bool force)
        {
            // Pixel edge for the requested DPI, for example 144 gives 16*144/96 = 24 and 120 gives
            // 20.
            var size = (int)Math.Round(16 * dpi / 96);
            var oldImage = Image;
            if (force || oldImage == null || oldImage.Width != size)
            {
                var visual = new System.Windows.Media.DrawingVisual();
                using (var context = visual.RenderOpen())
                {
                    context.DrawImage(imageSource, new System.Windows.Rect(0, 0, size, size));
                }
                // Rendering at 96 DPI makes one WPF unit equal one pixel, so the result is exactly
                // size by size pixels. Pbgra32 has the same premultiplied byte layout as
                // Format32bppPArgb, so the pixels can be copied without conversion.
                var renderBitmap = new System.Windows.Media.Imaging.RenderTargetBitmap(size, size, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
                renderBitmap.Render(visual);
                var bitmap = new System.Drawing.Bitmap(size, size, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                try
                {
                    var bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, size, size), System.Drawing.Imaging.ImageLockMode.WriteOnly, bitmap.PixelFormat);
                    try
                    {
                        // Int32Rect.Empty copies the whole source, and the buffer length is stride
                        // times rows of the locked bitmap.
                        renderBitmap.CopyPixels(System.Windows.Int32Rect.Empty, bitmapData.Scan0, bitmapData.Stride * size, bitmapData.Stride);
                    }
                    finally
                    {
                        bitmap.UnlockBits(bitmapData);
                    }
                    Image = bitmap;
                }
                catch
                {
                    // If locking, copying or assignment fails, the new bitmap is freed and the old
                    // image stays in place.
                    bitmap.Dispose();
                    throw;
                }
                // The previous bitmap is disposed only after the new one has been assigned.
                oldImage?.Dispose();
            }
        }

        protected override void OnClick(EventArgs e)
        {
            ClickHandler?.Invoke(this, e);
            base.OnClick(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Image?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

using System.Drawing;
using System.Drawing.Imaging;

namespace CommonServersLib
{
    /// <summary>
    /// Image operations of the map tiles and icons.
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>Width and height of the image file.</summary>
        public static Size GetDimensions(string path)
        {
            using (Image image = Image.FromFile(path))
            {
                return image.Size;
            }
        }

        /// <summary>A grayscale copy of the bitmap (luminance weights 0.3, 0.59, 0.11), alpha kept.</summary>
        public static Bitmap MakeGrayscale(Bitmap original)
        {
            Bitmap result = new Bitmap(original.Width, original.Height);
            using (Graphics g = Graphics.FromImage(result))
            using (ImageAttributes attributes = new ImageAttributes())
            {
                attributes.SetColorMatrix(new ColorMatrix(new float[][]
                {
                    new float[] { .3f, .3f, .3f, 0, 0 },
                    new float[] { .59f, .59f, .59f, 0, 0 },
                    new float[] { .11f, .11f, .11f, 0, 0 },
                    new float[] { 0, 0, 0, 1, 0 },
                    new float[] { 0, 0, 0, 0, 1 }
                }));
                g.DrawImage(original, new Rectangle(0, 0, original.Width, original.Height),
                    0, 0, original.Width, original.Height, GraphicsUnit.Pixel, attributes);
            }
            return result;
        }

        /// <summary>A copy of the base bitmap with the overlay drawn over its bottom right corner.</summary>
        public static Bitmap OverlayBitmaps(Bitmap baseImage, Bitmap overlay)
        {
            Bitmap result = new Bitmap(baseImage.Width, baseImage.Height);
            using (Graphics g = Graphics.FromImage(result))
            {
                g.DrawImage(baseImage, 0, 0, baseImage.Width, baseImage.Height);
                int width = System.Math.Min(overlay.Width, baseImage.Width);
                int height = System.Math.Min(overlay.Height, baseImage.Height);
                g.DrawImage(overlay, baseImage.Width - width, baseImage.Height - height, width, height);
            }
            return result;
        }
    }
}

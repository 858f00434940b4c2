// Stand-in for AForge.NET, which no registry here serves: the members ImgProc calls, written from its calls.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;

namespace AForge.Math
{
    public class Histogram
    {
        public Histogram(int[] values)
        {
            Mean = values.Select((count, value) => (double)count * value).Sum() / values.Sum();
        }

        public double Mean { get; private set; }
    }
}

namespace AForge.Math.Geometry
{
    // ImgProc.cs uses this namespace and calls nothing in it; a type keeps the namespace.
    internal static class Unused { }
}

namespace AForge.Imaging
{
    public static class Image
    {
        public static bool IsGrayscale(Bitmap image)
        {
            // Only 8bpp indexed images with a gray palette count here, while AForge.NET also
            // treats 16bpp grayscale as gray.
            return image.PixelFormat == PixelFormat.Format8bppIndexed && image.Palette.Entries.Select(c => c.ToArgb())
                .SequenceEqual(Enumerable.Range(0, 256).Select(i => Color.FromArgb(i, i, i).ToArgb()));
        }

        public static void FormatImage(ref Bitmap image)
        {
            // 32bpp ARGB is also converted to 24bpp here, while AForge.NET keeps it as it is.
            if (image.PixelFormat == PixelFormat.Format24bppRgb || IsGrayscale(image)) return;
            Bitmap rgb = new Bitmap(image.Width, image.Height, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(rgb))
                g.DrawImage(image, new Rectangle(Point.Empty, image.Size));
            image = rgb;
        }

        // NewGray makes a gray-ramp 8bpp image, and Write sets its pixel (x, y) to value(x, y).
        internal static Bitmap NewGray(Size size, Func<int, int, byte> value)
        {
            Bitmap gray = new Bitmap(size.Width, size.Height, PixelFormat.Format8bppIndexed);
            ColorPalette palette = gray.Palette;
            for (int i = 0; i < 256; i++) palette.Entries[i] = Color.FromArgb(i, i, i);
            gray.Palette = palette;
            return Write(gray, value);
        }

        internal static Bitmap Write(Bitmap image, Func<int, int, byte> value)
        {
            BitmapData data = image.LockBits(new Rectangle(Point.Empty, image.Size), ImageLockMode.WriteOnly, image.PixelFormat);
            byte[] bytes = new byte[data.Stride * image.Height];
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++) bytes[y * data.Stride + x] = value(x, y);
            Marshal.Copy(bytes, 0, data.Scan0, bytes.Length);
            image.UnlockBits(data);
            return image;
        }
    }

    public class ImageStatistics
    {
        public ImageStatistics(Bitmap image)
        {
            int[] values = new int[256];
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++) values[image.GetPixel(x, y).R]++;
            Gray = new Math.Histogram(values);
        }

        public Math.Histogram Gray { get; private set; }
    }
}

namespace AForge.Imaging.Filters
{
    public interface IFilter
    {
        Bitmap Apply(Bitmap image);
    }

    public class GrayscaleBT709 : IFilter
    {
        public Bitmap Apply(Bitmap image)
        {
            // Only 24bpp RGB is accepted here, while AForge.NET's filter also takes 32bpp and
            // 48/64bpp colour images.
            if (image.PixelFormat != PixelFormat.Format24bppRgb) throw new ArgumentException("Not 24bpp RGB");
            return Image.NewGray(image.Size, (x, y) =>
            {
                Color c = image.GetPixel(x, y);
                return (byte)System.Math.Round(0.2126 * c.R + 0.7152 * c.G + 0.0722 * c.B);
            });
        }
    }

    public class Crop
    {
        private Rectangle rect;

        public Crop(Rectangle rect)
        {
            this.rect = rect;
        }

        public Bitmap Apply(Bitmap image)
        {
            Rectangle source = new Rectangle(Point.Empty, image.Size);
            // The result is always an 8bpp gray image built from the red channel, with zeros
            // outside the source, while AForge.NET's Crop keeps the source pixel format.
            return Image.NewGray(rect.Size, (x, y) =>
                source.Contains(rect.X + x, rect.Y + y) ? image.GetPixel(rect.X + x, rect.Y + y).R : (byte)0);
        }
    }

    // Minimum or maximum of each pixel's 3x3 neighbours inside the rectangle, read from a copy.
    public abstract class Morphology
    {
        protected abstract byte Pick(byte value, byte neighbour);

        public void ApplyInPlace(Bitmap image, Rectangle? area = null)
        {
            Rectangle rect = new Rectangle(Point.Empty, image.Size);
            rect.Intersect(area ?? rect);
            using (Bitmap copy = (Bitmap)image.Clone())
                Image.Write(image, (x, y) =>
                {
                    byte v = copy.GetPixel(x, y).R;
                    if (rect.Contains(x, y))
                        for (int ny = y - 1; ny <= y + 1; ny++)
                            for (int nx = x - 1; nx <= x + 1; nx++)
                                if (rect.Contains(nx, ny)) v = Pick(v, copy.GetPixel(nx, ny).R);
                    return v;
                });
        }
    }

    public class Erosion : Morphology
    {
        protected override byte Pick(byte value, byte neighbour) { return System.Math.Min(value, neighbour); }
    }

    public class Dilatation : Morphology
    {
        protected override byte Pick(byte value, byte neighbour) { return System.Math.Max(value, neighbour); }
    }
}

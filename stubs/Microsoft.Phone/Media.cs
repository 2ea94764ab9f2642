// Stands in for Silverlight's System.Windows.Media and .Imaging: brushes, transforms and bitmaps,
// decoded with StbImageSharp and saved as JPEG with StbImageWriteSharp.
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace System.Windows.Media
{
    public enum Stretch { None, Fill, Uniform, UniformToFill }

    public record struct Color(byte A, byte R, byte G, byte B)
    {
        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color(a, r, g, b);
    }

    public abstract class Brush
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush()
        {
        }

        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public abstract class Transform
    {
    }

    public class CompositeTransform : Transform
    {
        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;
        public double Rotation { get; set; }
    }

    public abstract class ImageSource
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public enum BitmapCreateOptions { None, DelayCreation = 2 }

    public abstract class BitmapSource : ImageSource
    {
        // Premultiplied ARGB, a pixel an int, row by row.
        internal int[] pixels = new int[0];
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }

        public void SetSource(Stream streamSource)
        {
            var image = ImageResult.FromStream(streamSource, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            PixelWidth = image.Width;
            PixelHeight = image.Height;
            pixels = new int[PixelWidth * PixelHeight];
            for (int i = 0; i < pixels.Length; i++)
            {
                int a = image.Data[4 * i + 3];
                pixels[i] = a << 24 | image.Data[4 * i] * a / 255 << 16 | image.Data[4 * i + 1] * a / 255 << 8 | image.Data[4 * i + 2] * a / 255;
            }
        }
    }

    public class BitmapImage : BitmapSource
    {
        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            SetSource(Application.GetResourceStream(uriSource).Stream);
        }

        public BitmapCreateOptions CreateOptions { get; set; } = BitmapCreateOptions.DelayCreation;
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            pixels = new int[pixelWidth * pixelHeight];
        }

        public WriteableBitmap(BitmapSource source)
        {
            PixelWidth = source.PixelWidth;
            PixelHeight = source.PixelHeight;
            pixels = (int[])source.pixels.Clone();
        }

        public int[] Pixels => pixels;
    }

    // The phone's SaveJpeg extension; the bitmap is written at its own size.
    public static class Extensions
    {
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            var rgb = new byte[bitmap.Pixels.Length * 3];
            for (int i = 0; i < bitmap.Pixels.Length; i++)
            {
                rgb[3 * i] = (byte)(bitmap.Pixels[i] >> 16);
                rgb[3 * i + 1] = (byte)(bitmap.Pixels[i] >> 8);
                rgb[3 * i + 2] = (byte)bitmap.Pixels[i];
            }
            new ImageWriter().WriteJpg(rgb, bitmap.PixelWidth, bitmap.PixelHeight, StbImageWriteSharp.ColorComponents.RedGreenBlue, targetStream, quality);
        }
    }
}

using System;
using System.IO;
using System.Windows.Media.Imaging;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Media.PhoneExtensions;

namespace UIFramework.Common
{
    public static class ImageHelper
    {
        /// <summary>
        /// A copy of the bitmap with the watermark art blended into its bottom-right corner.
        /// </summary>
        public static WriteableBitmap CreateWaterMark(WriteableBitmap bitmap)
        {
            var result = new WriteableBitmap(bitmap);
            var mark = new WriteableBitmap(new BitmapImage(new Uri("/UIFramework;component/Images/watermark.png", UriKind.Relative)));
            int left = result.PixelWidth - mark.PixelWidth, top = result.PixelHeight - mark.PixelHeight;
            for (int y = 0; y < mark.PixelHeight; y++)
            {
                for (int x = 0; x < mark.PixelWidth; x++)
                {
                    int source = mark.Pixels[y * mark.PixelWidth + x], index = (top + y) * result.PixelWidth + left + x;
                    // Premultiplied: each channel is the mark's plus the photo's times the mark's transparency.
                    int transparency = 255 - (int)((uint)source >> 24), blended = 0;
                    for (int shift = 0; shift < 32; shift += 8)
                    {
                        blended |= (((source >> shift) & 255) + ((result.Pixels[index] >> shift) & 255) * transparency / 255) << shift;
                    }
                    result.Pixels[index] = blended;
                }
            }
            return result;
        }

        /// <summary>
        /// Saves the bitmap as a JPEG into the phone's pictures; false when it can't be written.
        /// </summary>
        public static bool SaveImage(WriteableBitmap bitmap, string fileName)
        {
            try
            {
                using (var stream = new MemoryStream())
                {
                    bitmap.SaveJpeg(stream, bitmap.PixelWidth, bitmap.PixelHeight, 0, 90);
                    stream.Position = 0;
                    new MediaLibrary().SavePicture(fileName, stream);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

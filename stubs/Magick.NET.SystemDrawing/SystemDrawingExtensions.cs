// Working replacement for Magick.NET's System.Drawing bridge, written from the back end's calls:
// images cross between the two libraries as lossless PNG.
using System.Drawing;
using System.Drawing.Imaging;
using ImageMagick.Factories;

namespace ImageMagick
{
    public static class SystemDrawingExtensions
    {
        public static Bitmap ToBitmap(this IMagickImage<byte> image)
        {
            using var stream = new MemoryStream(image.ToByteArray(MagickFormat.Png));
            using var loaded = new Bitmap(stream);
            return new Bitmap(loaded);
        }

        public static IMagickImage<byte> Create(this IMagickImageFactory<byte> factory, Bitmap bitmap)
        {
            using var stream = new MemoryStream();
            bitmap.Save(stream, ImageFormat.Png);
            return factory.Create(stream.ToArray());
        }
    }
}

// Working replacement for the graphics converter library, written from the back end's callers:
// it turns an image into a binary graphic block: ESC "GB", the width in 8-dot bytes (3 ASCII digits),
// the height in 8-dot blocks (3 ASCII digits), then the 1-bit raster (rows top first, high bit left, 1 = dot).
using System.Drawing;
using System.Text;

namespace Sato.Graphics
{
    public static class SbplConverter
    {
        private static readonly int[,] Bayer4 = { { 0, 8, 2, 10 }, { 12, 4, 14, 6 }, { 3, 11, 1, 9 }, { 15, 7, 13, 5 } };

        /// <summary>With dither the grey levels become an ordered dot pattern; without it, a plain threshold.</summary>
        public static void Convert(string imagePath, string outPath, bool dither)
        {
            using var bitmap = new Bitmap(imagePath);
            int widthBytes = (bitmap.Width + 7) / 8;
            int heightBlocks = (bitmap.Height + 7) / 8;
            byte[] raster = new byte[widthBytes * heightBlocks * 8];
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    Color c = bitmap.GetPixel(x, y);
                    double level = (0.299 * c.R + 0.587 * c.G + 0.114 * c.B) * c.A / 255 + (255 - c.A);
                    double limit = dither ? (Bayer4[y % 4, x % 4] + 0.5) * 16 : 128;
                    if (level < limit)
                    {
                        raster[y * widthBytes + x / 8] |= (byte)(0x80 >> (x % 8));
                    }
                }
            }
            using var output = File.Create(outPath);
            byte[] header = Encoding.ASCII.GetBytes($"\u001bGB{widthBytes:D3}{heightBlocks:D3}");
            output.Write(header, 0, header.Length);
            output.Write(raster, 0, raster.Length);
        }
    }
}

using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace AIOTV2.Controllers
{
    public partial class SBPLPreviewController
    {
        /// <summary>
        /// The printer's 1-bit raster (rows top first, leftmost dot in the high bit, 1 = dot) as a
        /// bitmap with black dots on white.
        /// </summary>
        private static Bitmap CreateBmpFromBuffer(byte[] data, int bytesPerRow, int rows)
        {
            Bitmap bitmap = new Bitmap(bytesPerRow * 8, rows, PixelFormat.Format1bppIndexed);
            BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, rows), ImageLockMode.WriteOnly, PixelFormat.Format1bppIndexed);
            byte[] row = new byte[bitmapData.Stride];
            for (int y = 0; y < rows; y++)
            {
                for (int i = 0; i < bytesPerRow; i++)
                {
                    // In the default palette a set bit is white, so the dots are inverted.
                    row[i] = (byte)~data[y * bytesPerRow + i];
                }
                Marshal.Copy(row, 0, bitmapData.Scan0 + y * bitmapData.Stride, row.Length);
            }
            bitmap.UnlockBits(bitmapData);
            return bitmap;
        }
    }
}

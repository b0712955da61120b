using System.Drawing;
using System.Drawing.Imaging;

namespace AIOTV2.Classes.Helper
{
    public static partial class GraphicsHelper
    {
        /// <summary>
        /// The 2x2 cell is added to 4 times the 4x4 cell, so the 4x4 map sets the pattern inside
        /// each 4x4 block and this map offsets the four blocks of an 8x8 tile.
        /// </summary>
        private static readonly int[,] Bayer2x2 = { { 0, 2 }, { 3, 1 } };

        /// <summary>
        /// Ordered dithering with the 8x8 Bayer map (0..63), built from the 4x4 BayerMatrix and
        /// the 2x2 map. Luma below the cell's threshold gives black.
        /// </summary>
        private static Bitmap BayerDither(Bitmap image)
        {
            int width = image.Width;
            int height = image.Height;
            Bitmap resultImage = new Bitmap(width, height, PixelFormat.Format24bppRgb);

            // Both bitmaps are locked as 24bpp, so every pixel is three bytes in B, G, R order
            // whatever the source's own format.
            BitmapData inputData = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            BitmapData outputData = resultImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);

            unsafe
            {
                byte* inputPixels = (byte*)inputData.Scan0;
                byte* outputPixels = (byte*)outputData.Scan0;

                for (int y = 0; y < height; y++)
                {
                    // Rows are reached through Stride, which can exceed width * 3 because rows are
                    // padded.
                    byte* inputRow = inputPixels + (y * inputData.Stride);
                    byte* outputRow = outputPixels + (y * outputData.Stride);

                    for (int x = 0; x < width; x++)
                    {
                        int b = inputRow[x * 3];
                        int g = inputRow[x * 3 + 1];
                        int r = inputRow[x * 3 + 2];
                        double luma = r * 0.299 + g * 0.587 + b * 0.114;

                        int cell = 4 * BayerMatrix[y % 4, x % 4] + Bayer2x2[(y / 4) % 2, (x / 4) % 2];
                        // The threshold sits at the cell's centre: cell 0 gives 2.0 and cell 63
                        // gives 254.0, so luma 0 stays black and luma 255 stays white.
                        double threshold = (cell + 0.5) * 256.0 / 64.0;
                        byte value = (byte)(luma >= threshold ? 255 : 0);

                        outputRow[x * 3] = value;
                        outputRow[x * 3 + 1] = value;
                        outputRow[x * 3 + 2] = value;
                    }
                }
            }

            image.UnlockBits(inputData);
            resultImage.UnlockBits(outputData);
            return resultImage;
        }
    }
}

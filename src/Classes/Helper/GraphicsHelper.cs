/*
 * Turns images into black-and-white bitmaps and printer-ready bytes. DitherImage loads a file
 * through ImageMagick as grayscale; for 8 bpp it returns that bitmap, and for 1 bpp it runs
 * ApplyDither and packs the result with ConvertTo1Bpp. ApplyDither picks plain thresholding, an
 * ordered 4x4 Bayer pattern, or an error-diffusion kernel that ErrorDiffusionDither applies with
 * its matching divisor. MagickConvertBitmapIntoByteArray then encodes a bitmap as PCX, BMP or
 * row-packed logo bytes.
 */
using ImageMagick;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace AIOTV2.Classes.Helper
{
    public static partial class GraphicsHelper
    {
        /// <summary>
        /// The numeric values matter, because DitherImage casts an int straight to this enum.
        /// </summary>
        public enum DitherMode
        {
            Disabled = -1,
            FloydSteinberg = 0,
            OrderedDithering = 1,
            Burkes = 2,
            Stucki = 3,
            JarvisJudiceNinke = 4,
            Sierra = 5,
            StevensonArce = 6,
            Bayer = 7
        }

        /// <summary>
        /// Only EightBpp skips dithering in DitherImage; any other value takes the 1 bpp path.
        /// </summary>
        public enum BitsPerPixel
        {
            OneBpp = 1,
            EightBpp = 8
        }

        /// <summary>
        /// Each row is centred on the current pixel's column, and the first row gives nothing to the
        /// current pixel or those left of it. The weights sum to 32, which matches the divisor
        /// passed in ApplyDither.
        /// </summary>
        private static readonly double[][] BurkesMatrix = new double[][]
        {
            new double[] { 0, 0, 0, 8, 4 },
            new double[] { 2, 4, 8, 4, 2 }
        };

        /// <summary>
        /// Rows are the current row and the next two, centred on the pixel's column; weights sum to
        /// 12 + 20 + 10 = 42, matching the divisor in ApplyDither.
        /// </summary>
        private static readonly double[][] StuckiMatrix = new double[][]
        {
            new double[] { 0, 0, 0, 8, 4 },
            new double[] { 2, 4, 8, 4, 2 },
            new double[] { 1, 2, 4, 2, 1 }
        };

        /// <summary>
        /// Weights sum to 12 + 23 + 13 = 48, the divisor used for this kernel.
        /// </summary>
        private static readonly double[][] JarvisJudiceNinkeMatrix = new double[][]
        {
            new double[] { 0, 0, 0, 7, 5 },
            new double[] { 3, 5, 7, 5, 3 },
            new double[] { 1, 3, 5, 3, 1 }
        };

        /// <summary>
        /// Weights sum to 8 + 17 + 7 = 32, the divisor used for this kernel.
        /// </summary>
        private static readonly double[][] SierraMatrix = new double[][]
        {
            new double[] { 0, 0, 0, 5, 3 },
            new double[] { 2, 4, 5, 4, 2 },
            new double[] { 0, 2, 3, 2, 0 }
        };

        /// <summary>
        /// Seven columns reach three pixels to either side; weights sum to 32 + 84 + 50 + 34 = 200,
        /// and the first row's 32 falls two pixels right of the current one.
        /// </summary>
        private static readonly double[][] StevensonArceMatrix = new double[][]
        {
            new double[] { 0, 0, 0, 0, 0, 32, 0 },
            new double[] { 12, 0, 26, 0, 30, 0, 16 },
            new double[] { 0, 12, 0, 26, 0, 12, 0 },
            new double[] { 5, 0, 12, 0, 12, 0, 5 }
        };

        /// <summary>
        /// Holds each value from 0 to 15 once; OrderedDither multiplies it by 17, so thresholds run
        /// from 0 to 255 across a tile.
        /// </summary>
        private static readonly int[,] BayerMatrix = new int[,]
        {
            { 0, 8, 2, 10 },
            { 12, 4, 14, 6 },
            { 3, 11, 1, 9 },
            { 15, 7, 13, 5 }
        };

        public static Bitmap ApplyDither(Bitmap image, DitherMode ditherMode)
        {
            switch (ditherMode)
            {
                case DitherMode.Disabled:
                    return ConvertImageToBlackAndWhite(image);

                case DitherMode.FloydSteinberg:
                    return FloydSteinbergDither(image);

                case DitherMode.OrderedDithering:
                    return OrderedDither(image);

                case DitherMode.Burkes:
                    return ErrorDiffusionDither(image, BurkesMatrix, 32.0);

                case DitherMode.Stucki:
                    return ErrorDiffusionDither(image, StuckiMatrix, 42.0);

                case DitherMode.JarvisJudiceNinke:
                    return ErrorDiffusionDither(image, JarvisJudiceNinkeMatrix, 48.0);

                case DitherMode.Sierra:
                    return ErrorDiffusionDither(image, SierraMatrix, 32.0);

                case DitherMode.StevensonArce:
                    return ErrorDiffusionDither(image, StevensonArceMatrix, 200.0);

                case DitherMode.Bayer:
                    return BayerDither(image);

                default:
                    throw new ArgumentException("Invalid dithering mode");
            }
        }

        /// <summary>
        /// Thresholds at 128 with no error carried between pixels; used for DitherMode.Disabled.
        /// </summary>
        private static Bitmap ConvertImageToBlackAndWhite(Bitmap original)
        {
            Bitmap bwImage = new Bitmap(original.Width, original.Height);

            for (int y = 0; y < original.Height; y++)
            {
                for (int x = 0; x < original.Width; x++)
                {
                    Color pixel = original.GetPixel(x, y);
                    // Weighted luminance: pure red (255,0,0) gives 76 and turns black, while pure
                    // green gives 150 and turns white.
                    int intensity = (int)((pixel.R * 0.3) + (pixel.G * 0.59) + (pixel.B * 0.11));

                    if (intensity < 128)
                    {
                        bwImage.SetPixel(x, y, Color.Black);
                    }
                    else
                    {
                        bwImage.SetPixel(x, y, Color.White);
                    }
                }
            }

            return bwImage;
        }

        private static Bitmap FloydSteinbergDither(Bitmap image)
        {
            double[][] matrix = new double[][]
            {
                new double[] { 0, 0, 7 },
                new double[] { 3, 5, 1 }
            };

            // The weights 7, 3, 5 and 1 sum to 16. The first row's 7 lands on the pixel right of
            // the current one, which is the centre index 1.
            return ErrorDiffusionDither(image, matrix, 16.0);
        }

        /// <summary>
        /// Compares each pixel with a threshold that depends on its position in the 4x4 Bayer tile,
        /// so flat grays become regular patterns; no error is carried between pixels.
        /// </summary>
        private static Bitmap OrderedDither(Bitmap image)
        {
            int width = image.Width;
            int height = image.Height;
            Bitmap resultImage = new Bitmap(width, height, PixelFormat.Format24bppRgb);

            // Both images are locked as 24 bpp, so each pixel is three bytes in blue, green, red
            // order and one stride serves both.
            BitmapData inputData = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            BitmapData outputData = resultImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);

            int stride = inputData.Stride;
            int bayerSize = 4; // Bayer matrix is 4x4
            int threshold = 17;

            unsafe
            {
                byte* inputPixels = (byte*)inputData.Scan0;
                byte* outputPixels = (byte*)outputData.Scan0;

                for (int y = 0; y < height; y++)
                {
                    byte* inputRow = inputPixels + (y * stride);
                    byte* outputRow = outputPixels + (y * stride);

                    for (int x = 0; x < width; x++)
                    {
                        byte b = *(inputRow + (x * 3));
                        byte g = *(inputRow + (x * 3 + 1));
                        byte r = *(inputRow + (x * 3 + 2));

                        // Plain average, unlike the luminance weights in
                        // ConvertImageToBlackAndWhite.
                        int intensity = (r + g + b) / 3;

                        // Get Bayer matrix value and scale to create more contrast
                        int bayerValue = BayerMatrix[y % bayerSize, x % bayerSize] * threshold;
                        // Example: intensity 100 on a cell holding 6 is compared with 102 and
                        // turns black; on a cell holding 5 it is compared with 85 and turns white.
                        // A cell holding 0 always gives white.
                        byte ditheredValue = (byte)(intensity >= bayerValue ? 255 : 0);

                        // Set as black or white only, not grayscale
                        *(outputRow + (x * 3)) = ditheredValue;
                        *(outputRow + (x * 3 + 1)) = ditheredValue;
                        *(outputRow + (x * 3 + 2)) = ditheredValue;
                    }
                }
            }

            image.UnlockBits(inputData);
            resultImage.UnlockBits(outputData);
            return resultImage;
        }

        /// <summary>
        /// Thresholds weighted luminance at 128 and packs eight pixels per byte into a 1 bpp
        /// indexed bitmap.
        /// </summary>
        public static Bitmap ConvertTo1Bpp(Bitmap original)
        {
            int width = original.Width;
            int height = original.Height;

            // Create a 1-bit per pixel black and white image
            Bitmap bwImage = new Bitmap(width, height, PixelFormat.Format1bppIndexed);
            // The array starts zeroed and the default 1 bpp palette maps 0 to black, so only white
            // pixels need a bit set; padding at the end of each stride stays zero.
            BitmapData bmpData = bwImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format1bppIndexed);

            int stride = bmpData.Stride;
            int byteCount = stride * height;
            byte[] pixelData = new byte[byteCount];

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color pixel = original.GetPixel(x, y);
                    int intensity = (int)(pixel.R * 0.3 + pixel.G * 0.59 + pixel.B * 0.11);

                    // Set pixel based on threshold
                    if (intensity >= 128)
                    { // White
                        int byteIndex = y * stride + (x >> 3);
                        // Bits are packed most significant first: x = 10 lands in byte 1 of the
                        // row with mask 0x80 >> 2 = 0x20.
                        pixelData[byteIndex] |= (byte)(0x80 >> (x & 7));
                    }
                }
            }

            // Write the pixel data back to the Bitmap
            System.Runtime.InteropServices.Marshal.Copy(pixelData, 0, bmpData.Scan0, byteCount);
            bwImage.UnlockBits(bmpData);

            return bwImage;
        }

        /// <summary>
        /// Works in place on a grayscale copy: pixels are visited left to right and top to bottom,
        /// each snapped to 0 or 255, and the rounding error is pushed onto neighbours the kernel
        /// covers, scaled by weight / divisor.
        /// </summary>
        private static Bitmap ErrorDiffusionDither(Bitmap image, double[][] matrix, double divisor)
        {
            int width = image.Width;
            int height = image.Height;
            int matrixHeight = matrix.Length;
            // The middle column, index matrixWidth / 2, is the current pixel's column, and the
            // kernel's first row is the current image row.
            int matrixWidth = matrix[0].Length;

            Bitmap resultImage = new Bitmap(width, height, PixelFormat.Format24bppRgb);

            BitmapData inputData = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            BitmapData outputData = resultImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            unsafe
            {
                byte* inputPixels = (byte*)inputData.Scan0;
                byte* outputPixels = (byte*)outputData.Scan0;
                // Input and output share this stride because both are 24 bpp images of the same
                // width.
                int stride = inputData.Stride;

                // Convert to grayscale for processing
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        byte* pixel = inputPixels + (y * stride) + (x * 3);
                        // Bytes are blue, green, red; their plain average is written to all three
                        // output channels.
                        int gray = (*(pixel + 2) + *(pixel + 1) + *pixel) / 3;
                        *(outputPixels + (y * stride) + (x * 3)) = (byte)gray;
                        *(outputPixels + (y * stride) + (x * 3 + 1)) = (byte)gray;
                        *(outputPixels + (y * stride) + (x * 3 + 2)) = (byte)gray;
                    }
                }

                // Apply error diffusion
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        byte* pixel = outputPixels + (y * stride) + (x * 3);
                        int oldValue = *pixel;
                        int newValue = oldValue < 128 ? 0 : 255;
                        // Example: gray 100 becomes 0 with error 100, while gray 200 becomes 255
                        // with error -55, which darkens the neighbours.
                        int error = oldValue - newValue;

                        // Update current pixel
                        *pixel = *(pixel + 1) = *(pixel + 2) = (byte)newValue;

                        // Distribute error according to matrix
                        for (int my = 0; my < matrixHeight; my++)
                        {
                            // Kernel rows below the last image row are dropped, so the bottom rows
                            // pass on less error.
                            if (y + my >= height) break;

                            // For a width-5 kernel mx runs from -2 to 2 and matrixX from 0 to 4;
                            // columns past either image edge are skipped and their share is lost.
                            for (int mx = -matrixWidth / 2; mx <= matrixWidth / 2; mx++)
                            {
                                if (x + mx >= 0 && x + mx < width)
                                {
                                    int matrixX = mx + (matrixWidth / 2);
                                    if (matrixX >= 0 && matrixX < matrixWidth)
                                    {
                                        // Only pixels not yet visited receive error, because every
                                        // kernel has zeros at and left of the centre in its first
                                        // row.
                                        double weight = matrix[my][matrixX] / divisor;
                                        // The cast truncates toward zero: with Floyd-Steinberg an
                                        // error of 100 gives the right neighbour 43 (from 43.75)
                                        // and the one below 31 (from 31.25), and an error of -55
                                        // gives -24.
                                        int errorDiffusion = (int)(error * weight);

                                        byte* neighborPixel = outputPixels + ((y + my) * stride) + ((x + mx) * 3);
                                        int currentNeighborValue = *neighborPixel;
                                        // Clamping keeps the neighbour within a byte, so any error
                                        // beyond 0 or 255 is discarded.
                                        int newNeighborValue = Math.Clamp(currentNeighborValue + errorDiffusion, 0, 255);
                                        *neighborPixel = *(neighborPixel + 1) = *(neighborPixel + 2) = (byte)newNeighborValue;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            image.UnlockBits(inputData);
            // AdjustBrightness returns a further new bitmap, so the caller receives that one
            // rather than resultImage.
            resultImage.UnlockBits(outputData);

            // Add brightness adjustment to make image more visible
            return AdjustBrightness(resultImage, 1.6f);
        }

        /// <summary>
        /// Multiplies each colour channel by the factor and clamps it, keeping alpha; with 1.6 a
        /// channel of 100 becomes 160 and 200 becomes 255 (from 320).
        /// </summary>
        private static Bitmap AdjustBrightness(Bitmap image, float brightnessFactor)
        {
            Bitmap adjustedImage = new Bitmap(image.Width, image.Height);

            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    Color pixel = image.GetPixel(x, y);

                    // Increase brightness by multiplying by brightnessFactor
                    int r = (int)(pixel.R * brightnessFactor);
                    int g = (int)(pixel.G * brightnessFactor);
                    int b = (int)(pixel.B * brightnessFactor);

                    // Clamp values to a valid range [0, 255]
                    r = Math.Clamp(r, 0, 255);
                    g = Math.Clamp(g, 0, 255);
                    b = Math.Clamp(b, 0, 255);

                    adjustedImage.SetPixel(x, y, Color.FromArgb(pixel.A, r, g, b));
                }
            }

            return adjustedImage;
        }

        public static Bitmap DitherImage(string path, int ditherMode, BitsPerPixel bpp)
        {
            // A null or empty path gives null instead of an exception.
            if (string.IsNullOrEmpty(path)) return null;

            Console.WriteLine($"ditherMode: {ditherMode}");
            var ext = Path.GetExtension(path);
            Bitmap pngImage = null;

            if (bpp == BitsPerPixel.EightBpp)
            {
                using (var magickImage = new MagickImage(path))
                {
                    // Both branches convert to grayscale before leaving ImageMagick, so the
                    // returned bitmap and the dither input are already gray.
                    magickImage.ColorSpace = ColorSpace.Gray;
                    pngImage = magickImage.ToBitmap(); // Convert ImageMagick image to Bitmap
                    return pngImage;
                }
            }
            else
            {
                using (var magickImage = new MagickImage(path))
                {
                    magickImage.ColorSpace = ColorSpace.Gray;

                    pngImage = magickImage.ToBitmap(); // Convert ImageMagick image to Bitmap
                    // The int is cast without checking; a value outside the enum makes ApplyDither
                    // throw ArgumentException.
                    var ditheredImage = ApplyDither(pngImage, (DitherMode)ditherMode);
                    return ConvertTo1Bpp(ditheredImage);
                }
            }
        }

        public static Bitmap GetBitmapFromFilePath(string filePath)
        {
            using (var magickImage = new MagickImage(filePath))
            {
                // The MagickImage is disposed on return, while the Bitmap it produced belongs to
                // the caller.
                return magickImage.ToBitmap();
            }
        }

        public static byte[] MagickConvertBitmapIntoByteArray(Bitmap bitmap, string fileFormat)
        {
            // Format names are matched exactly and case-sensitively; any other name returns null.
            if (fileFormat == "PCX")
            {
                var imageFactory = new ImageMagick.Factories.MagickFactory();
                var image = new MagickImage(imageFactory.Image.Create(bitmap));

                using var convertedImage = new MagickImage(image);
                convertedImage.Format = MagickFormat.Pcx;
                // Depth 1 on a gray palette image gives a two-colour PCX, and Negate then swaps
                // black and white, so dark pixels come out as the light entry.
                convertedImage.Depth = 1;
                convertedImage.ColorSpace = ColorSpace.Gray;
                convertedImage.ColorType = ColorType.Palette;
                convertedImage.Negate();

                return convertedImage.ToByteArray();
            }
            else if (fileFormat == "BMP")
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    bitmap.Save(memoryStream, ImageFormat.Bmp);
                    return memoryStream.ToArray();
                }
            }
            else if (fileFormat == "Logo")
            {
                return ConvertBitmapToLogoBytes(bitmap);
            }

            return null;
        }

        /// <summary>
        /// Returns raw 1 bpp rows, one bit per pixel, with no header.
        /// </summary>
        private static byte[] ConvertBitmapToLogoBytes(Bitmap bitmap)
        {
            if (bitmap == null) return null;

            // Make sure we're working with a 1-bit per pixel format
            var bmp = new Bitmap(bitmap);
            // After ConvertTo1Bpp a set bit means a white pixel.
            if (bmp.PixelFormat != PixelFormat.Format1bppIndexed)
            {
                bmp = ConvertTo1Bpp(bmp);
            }

            // Calculate bytes per row
            int bytesPerRow = (int)Math.Ceiling(bmp.Width / 8.0);
            // Rows are packed without stride padding: a width of 100 needs 13 bytes per row, while
            // the locked stride is 16.
            byte[] logoBytes = new byte[bytesPerRow * bmp.Height];

            BitmapData bmpData = bmp.LockBits(
                new Rectangle(0, 0, bmp.Width, bmp.Height),
                ImageLockMode.ReadOnly,
                bmp.PixelFormat);

            try
            {
                IntPtr ptr = bmpData.Scan0;
                int rowBytes = bmpData.Stride * bmp.Height;
                byte[] rowValues = new byte[rowBytes];
                Marshal.Copy(ptr, rowValues, 0, rowBytes);

                int targetIndex = 0;
                for (int y = 0; y < bmp.Height; y++)
                {
                    int position = y * bmpData.Stride;
                    // Only the first bytesPerRow bytes of each stride are copied, so padding is
                    // dropped.
                    for (int x = 0; x < bytesPerRow; x++)
                    {
                        logoBytes[targetIndex++] = rowValues[position + x];
                    }
                }
            }
            finally
            {
                bmp.UnlockBits(bmpData);
                if (bmp != bitmap) bmp.Dispose(); // Dispose only if we created a new bitmap
            }

            return logoBytes;
        }
    }
}

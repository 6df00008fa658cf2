/*
 * Provides independent image helpers with no shared state: a grayscale downscale, the average
 * colour of the central third of a bitmap, a dominant-colour histogram over quantized RGB, and a
 * hex colour parser. Each result is a new object or value, and the caller owns and disposes any
 * returned bitmap.
 */
using DCAndroidPort.Contracts.ImageCore;

using SkiaSharp;

namespace DCAndroidPort.Services.ImageOperations
{
    internal class SkiaImageOperations :IImageOperations
    {
        /// <summary>
        /// Always scales to exactly targetWidth pixels wide, so smaller bitmaps are enlarged. The
        /// height keeps the aspect ratio, and drawing into a Gray8 target converts the colours to
        /// gray.
        /// </summary>
        public SKBitmap ConvertToGrayScale(SKBitmap bitmap, int targetWidth = 100)
        {
            if (bitmap == null) { throw new ArgumentNullException(nameof(bitmap)); }
            if (bitmap.Width <= 0 || bitmap.Height <= 0)
            {
                throw new ArgumentException("Bitmap has invalid dimensions.", nameof(bitmap));
            }
            // A zero or negative width falls back to the default of 100.
            if (targetWidth <= 0) { targetWidth = 100; }

            int newWidth, newHeight;

            // Downscale first for performance
            if (bitmap.Width == bitmap.Height)
                newWidth = newHeight = targetWidth;
            else
            {
                newWidth = targetWidth;
                // Example: 400x300 at target 100 gives 100 * 300/400 = 75 rows. A very wide image
                // still gets at least 1 row.
                newHeight = Math.Max(
                    1,
                    (int)Math.Round(bitmap.Height * ((double)targetWidth / bitmap.Width))
                );
            }

            var scaled = new SKBitmap(new SKImageInfo(newWidth, newHeight, SKColorType.Gray8, SKAlphaType.Opaque));

            using (var canvas = new SKCanvas(scaled))
            using (var paint = new SKPaint())
            {
                paint.FilterQuality = SKFilterQuality.Medium;

                // Set the dest rect via SKRect.Create
                canvas.DrawBitmap(bitmap, SKRect.Create(newWidth, newHeight), paint);
            }

            return scaled;
        }
        /// <summary>
        /// Averages R, G and B over the middle third in each direction and ignores alpha. Returns
        /// SKColor.Empty for null, or when that region is empty, such as a width or height of 1.
        /// </summary>
        public SKColor GetCropRectAverageColor(SKBitmap bitmap)
        {
            if (bitmap == null) return SKColor.Empty;

            int width = bitmap.Width;
            int height = bitmap.Height;

            // Crop central region: 1/3 to 2/3
            int offsetX = width / 3;
            int offsetY = height / 3;
            // Example: width 10 gives offsetX 3 and 20/3 - 3 = 3 columns, covering x = 3..5.
            int regionWidth = (2 * width / 3) - offsetX;
            int regionHeight = (2 * height / 3) - offsetY;

            if (regionWidth <= 0 || regionHeight <= 0)
                return SKColor.Empty;

            long totalRed = 0, totalGreen = 0, totalBlue = 0;
            long pixelCount = (long)regionWidth * regionHeight;

            // The fast path reads raw memory only for 4-byte RGBA or BGRA layouts, and it sums the
            // stored channel bytes as they are.
            if (bitmap.BytesPerPixel == 4 &&
                (bitmap.ColorType == SKColorType.Bgra8888 || bitmap.ColorType == SKColorType.Rgba8888))
            {
                unsafe
                {
                    byte* basePtr = (byte*)bitmap.GetPixels().ToPointer();
                    int rowBytes = bitmap.RowBytes;
                    // Rows are walked by RowBytes rather than width * 4, so any padding at the end
                    // of a row is skipped.
                    basePtr += offsetY * rowBytes;

                    bool isBgra = bitmap.ColorType == SKColorType.Bgra8888;

                    if (isBgra)
                    {
                        for (int y = 0; y < regionHeight; y++)
                        {
                            byte* p = basePtr + offsetX * 4;
                            for (int x = 0; x < regionWidth; x++)
                            {
                                // BGRA stores blue first, so the channel order is reversed
                                // compared with the RGBA branch below.
                                totalBlue += p[0];
                                totalGreen += p[1];
                                totalRed += p[2];
                                p += 4;
                            }
                            basePtr += rowBytes;
                        }
                    }
                    else
                    {
                        for (int y = 0; y < regionHeight; y++)
                        {
                            byte* p = basePtr + offsetX * 4;
                            for (int x = 0; x < regionWidth; x++)
                            {
                                totalRed += p[0];
                                totalGreen += p[1];
                                totalBlue += p[2];
                                p += 4;
                            }
                            basePtr += rowBytes;
                        }
                    }

                    return new SKColor(
                        (byte)(totalRed / pixelCount),
                        (byte)(totalGreen / pixelCount),
                        (byte)(totalBlue / pixelCount)
                    );
                }
            }

            // Fallback: GetPixel
            for (int y = offsetY; y < offsetY + regionHeight; y++)
            {
                // Handles every other colour type one pixel at a time through GetPixel, which is
                // slower but format-independent.
                for (int x = offsetX; x < offsetX + regionWidth; x++)
                {
                    var pixel = bitmap.GetPixel(x, y);
                    totalRed += pixel.Red;
                    totalGreen += pixel.Green;
                    totalBlue += pixel.Blue;
                }
            }

            // The integer division truncates, and the three-argument SKColor has alpha 255.
            return new SKColor(
                (byte)(totalRed / pixelCount),
                (byte)(totalGreen / pixelCount),
                (byte)(totalBlue / pixelCount)
            );
        }
        /// <summary>
        /// Resizes to at most targetWidth wide and never enlarges. It then counts the pixels that
        /// are opaque enough into quantized RGB bins. It returns up to colorCount of the fullest
        /// bins, each with the mean true colour of its pixels and its share of the counted pixels.
        /// </summary>
        public IReadOnlyList<(SKColor Color, float Percent)> GetDomColors(SKBitmap bitmap, int colorCount = 5, int targetWidth = 200, int quantBits = 4, byte alphaThreshold = 8)
        {
            if (bitmap == null) throw new ArgumentNullException(nameof(bitmap));
            if (colorCount <= 0) return Array.Empty<(SKColor, float)>();

            // quantBits of q gives 2^(3q) bins, for example 4096 at the default of 4 and 262144 at
            // 6.
            quantBits = Math.Clamp(quantBits, 1, 6);

            // Downscale
            int newWidth, newHeight;
            if (bitmap.Width == bitmap.Height)
                newWidth = newHeight = Math.Min(targetWidth, bitmap.Width);
            else
            {
                newWidth = Math.Min(targetWidth, bitmap.Width);
                newHeight = Math.Max(1, (int)Math.Round(bitmap.Height * ((double)newWidth / bitmap.Width)));
            }

            // Unpremultiplied RGBA keeps the stored RGB unscaled by alpha, so semi-transparent
            // pixels are binned and averaged as their own colours.
            var resizeInfo = new SKImageInfo(newWidth, newHeight, SKColorType.Rgba8888, SKAlphaType.Unpremul);
            // Forcing Rgba8888 here is what lets the loop below read the bytes as R, G, B, A at
            // offsets 0 to 3.
            using var resized = bitmap.Resize(resizeInfo, SKFilterQuality.Medium)
                                ?? throw new Exception("Resize returned null");

            using var pixmap = resized.PeekPixels();
            var data = pixmap.GetPixelSpan();     // RAW memory; pixel format in pixmap.ColorType
            int rowBytes = pixmap.RowBytes;
            int width = resized.Width;
            int height = resized.Height;

            int bins = 1 << (3 * quantBits);
            var counts = new int[bins];
            var sumR = new long[bins];
            var sumG = new long[bins];
            var sumB = new long[bins];

            int shift = 8 - quantBits;
            long total = 0;

            for (int y = 0; y < height; y++)
            {
                int rowStart = y * rowBytes;
                for (int x = 0; x < width; x++)
                {
                    int idx = rowStart + x * 4;

                    byte R = data[idx + 0];
                    byte G = data[idx + 1];
                    byte B = data[idx + 2];
                    byte A = data[idx + 3];

                    // Pixels that are too transparent are left out of total as well, so the
                    // returned percentages refer only to the counted pixels.
                    if (A < alphaThreshold) continue;

                    // quantize on RGB only
                    int qr = R >> shift;
                    int qg = G >> shift;
                    int qb = B >> shift;
                    // The quantized channels are packed into one index. Example with q = 4: R 200
                    // → 12, G 100 → 6, B 30 → 1, so the bin is 12<<8 | 6<<4 | 1 = 3169.
                    int bin = (qr << (2 * quantBits)) | (qg << quantBits) | qb;

                    counts[bin]++;
                    sumR[bin] += R;
                    sumG[bin] += G;
                    sumB[bin] += B;
                    total++;
                }
            }

            // A fully transparent image returns an empty list rather than dividing by zero.
            if (total == 0) return Array.Empty<(SKColor, float)>();

            // collect and sort
            var nonZero = new List<(int bin, int cnt)>(Math.Min(colorCount * 4, bins));
            for (int i = 0; i < bins; i++)
            {
                int c = counts[i];
                if (c > 0) nonZero.Add((i, c));
            }
            // This sorts in descending order of count. List.Sort is unstable, so the order of bins
            // with equal counts is not fixed.
            nonZero.Sort((a, b) => b.cnt.CompareTo(a.cnt));
            if (nonZero.Count > colorCount) nonZero.RemoveRange(colorCount, nonZero.Count - colorCount);

            var result = new List<(SKColor, float)>(nonZero.Count);
            foreach (var (bin, cnt) in nonZero)
            {
                // Averaging the real channel values gives the colour the pixels actually had, not
                // the centre of the bin.
                int r = (int)Math.Round(sumR[bin] / (double)cnt);
                int g = (int)Math.Round(sumG[bin] / (double)cnt);
                int b = (int)Math.Round(sumB[bin] / (double)cnt);

                // The fractions of the returned colours add up to at most 1, and to less when some
                // bins are cut off.
                float fraction = (float)((double)cnt / total);
                result.Add((new SKColor((byte)r, (byte)g, (byte)b, 255), fraction));
            }

            return result;
        }
        /// <summary>
        /// Accepts an optional leading '#' followed by 3 or 6 hex digits. The outputs start at 0,
        /// and if a later pair fails to parse, the components parsed before it keep their values.
        /// </summary>
        public bool TryParseHexColor(string hex, out byte r, out byte g, out byte b)
        {
            r = g = b = 0;
            if (string.IsNullOrWhiteSpace(hex)) return false;

            // Strip leading '#'
            var s = hex.Trim();
            if (s.StartsWith("#")) s = s.Substring(1);

            // Expand short form (RGB → RRGGBB)
            if (s.Length == 3)
            {
                // Example: "F0A" becomes "FF00AA".
                s = new string(new char[] { s[0], s[0], s[1], s[1], s[2], s[2] });
            }

            // Eight-digit forms that include alpha are rejected here.
            if (s.Length != 6) return false;

            // Parse pairs
            return byte.TryParse(s.Substring(0, 2),
                                     System.Globalization.NumberStyles.HexNumber,
                                     System.Globalization.CultureInfo.InvariantCulture,
                                     out r)
                && byte.TryParse(s.Substring(2, 2),
                                     System.Globalization.NumberStyles.HexNumber,
                                     System.Globalization.CultureInfo.InvariantCulture,
                                     out g)
                && byte.TryParse(s.Substring(4, 2),
                                     System.Globalization.NumberStyles.HexNumber,
                                     System.Globalization.CultureInfo.InvariantCulture,
                                     out b);
        }
    }
}

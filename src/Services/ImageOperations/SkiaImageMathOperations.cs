/*
 * Computes numeric fingerprints of SkiaSharp images for comparing them: a spiral-sample energy, an
 * average over a centre crop, five corner and centre brightness averages, a DCT-based 64-bit
 * perceptual hash with a Hamming distance to compare two hashes, and a chroma distance between two
 * colours in CIE Lab. Most methods expect a Gray8 bitmap, one byte per pixel, and read rows
 * through RowBytes because rows can be padded. The spiral feature chains the private helpers in
 * order: spiral points, pixel samples at those points, a 1D DCT, then the root mean square of the
 * coefficients. Pixmaps taken with PeekPixels are disposed in finally or using blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DCAndroidPort.Contracts.ImageCore;
using SkiaSharp;

namespace DCAndroidPort.Services.ImageOperations;

internal class SkiaImageMathOperations : IImageMath
{
    /// <summary>
    /// Walks an Archimedean spiral out from the image centre, samples pixel values along it and
    /// returns the rounded root mean square of their DCT coefficients. Because the transform is
    /// orthonormal, this equals the RMS of the sampled values themselves. If no spiral point falls
    /// inside the image, for example on a 1x1 bitmap where the first point is already two pixels
    /// out, the arrays are empty and Average throws InvalidOperationException.
    /// </summary>
    public double GetArchSpiroDelta(SKBitmap gray)
    {
        var points = GetArchSpiroDeltaPoints(gray, r0:2.0, growthPerRadian:2.0, dTheta:0.3);
        var spiralValues = Array.ConvertAll(GetArchSpiroDeltaValues(gray, points), b => (double)b);
        var coeffs = GetCoeffsDCT1D(spiralValues);
        return (Math.Round(Math.Sqrt(coeffs.Select(x => x * x).Average())));
    }

    /// <summary>
    /// DCT-II with orthonormal scaling. Example: data [1, 1] gives k=0 sum 2 times sqrt(1/2) =
    /// 1.414; k=1 sums cos(pi/4) + cos(3pi/4) = 0, so the result is [1.414, 0] and the sum of
    /// squares, 2, is preserved.
    /// </summary>
    public double[] GetCoeffsDCT1D(double[] data)
    {
        var orthonormal = true;
        var len = data.Length;
        if (len == 0) return Array.Empty<double>();
        var outData = new double[len];
        var scale0 = orthonormal ? Math.Sqrt(1.0 / len) : 1.0;
        var scaleK = orthonormal ? Math.Sqrt(2.0 / len) : 1.0;

        for (var k = 0; k < len; k++)
        {
            var sum = 0.0;
            var factorBase = Math.PI / len * k; // precompute
            for (var n = 0; n < len; n++)
                sum += data[n] * Math.Cos((n + 0.5) * factorBase);

            outData[k] = (k == 0 ? scale0 : scaleK) * sum;
        }

        return outData;
    }

    /// <summary>
    /// Returns rounded mean brightness of five square windows: the four corners and the centre.
    /// Each window is clipped to the image size, so on a small image the windows overlap.
    /// </summary>
    public unsafe (double TL, double TR, double Centre, double BL, double BR) GetFiveRegionAverages(
        SKBitmap gray, int windowSize = 10)
    {
        // Average region using pointer arithmetic (unsafe)
        double AverageRegionUnsafe(byte* data, int strideLoc, int sx, int sy, int rwi, int rhi)
        {
            if (rwi <= 0 || rhi <= 0) return 0.0;
            long sumLoc = 0;
            // Rows are stepped by stride rather than width because each row can carry padding
            // bytes.
            var basePtr = data + sy * strideLoc + sx;
            for (var y = 0; y < rhi; y++)
            {
                var row = basePtr + y * strideLoc;
                var xOff = 0;
                // unroll by 4
                for (; xOff <= rwi - 4; xOff += 4)
                    sumLoc += row[xOff] + row[xOff + 1] + row[xOff + 2] + row[xOff + 3];
                for (; xOff < rwi; xOff++)
                    sumLoc += row[xOff];
            }

            // The sum is a long, so a large window of 255-valued pixels cannot overflow before the
            // division.
            return Math.Round((double)sumLoc / (rwi * rhi));
        }


        if (gray == null) throw new ArgumentNullException(nameof(gray));
        if (gray.ColorType != SKColorType.Gray8)
            throw new ArgumentException("Bitmap must be 8-bit grayscale (Gray8).", nameof(gray));
        if (windowSize <= 0) throw new ArgumentOutOfRangeException(nameof(windowSize));

        var pixmap = gray.PeekPixels();
        try
        {
            var stride = pixmap.RowBytes;
            var width = gray.Width;
            var height = gray.Height;

            // Example: width 25 and window 10 put the top-right window at x=15 and the centre
            // window at x=(25-10)/2=7. On a zero-size image the window is 0 and each average
            // returns 0.0.
            var wSize = Math.Min(windowSize, width);
            var hSize = Math.Min(windowSize, height);

            var dataPtr = (byte*)pixmap.GetPixels();

            var topLeft = AverageRegionUnsafe(dataPtr, stride, 0, 0, wSize, hSize);
            var topRight = AverageRegionUnsafe(dataPtr, stride, Math.Max(0, width - wSize), 0, wSize, hSize);
            var center = AverageRegionUnsafe(dataPtr, stride, Math.Max(0, (width - wSize) / 2),
                Math.Max(0, (height - hSize) / 2), wSize,
                hSize);
            var bottomLeft = AverageRegionUnsafe(dataPtr, stride, 0, Math.Max(0, height - hSize), wSize, hSize);
            var bottomRight = AverageRegionUnsafe(dataPtr, stride, Math.Max(0, width - wSize),
                Math.Max(0, height - hSize), wSize, hSize);

            return (topLeft, topRight, center, bottomLeft, bottomRight);
        }
        finally
        {
            pixmap.Dispose();
        }
    }

    /// <summary>
    /// Rounded root mean square of the raw pixels in the centred crop of at most 30x30; a bitmap
    /// filled with value 100 gives 100. An empty image yields no values, so Average throws.
    /// </summary>
    public double GetMpointDelta(SKBitmap gray)
    {
        var gridValues = GetMPointGridValues(gray);
        return Math.Round(Math.Sqrt(gridValues.Select(v => v * v).Average()));
    }

    /// <summary>
    /// Perceptual hash: scales the image to dctSize square, runs a 2D DCT, and sets one bit per
    /// low-frequency coefficient in the top-left reducedSize block that lies above that block's
    /// mean, leaving out the DC term. At the defaults the DCT loop does 32^4, about one million,
    /// multiply-adds.
    /// </summary>
    public ulong GetPHash(SKBitmap gray, int dctSize = 32, int reducedSize = 8)
    {
        if (gray == null) throw new ArgumentNullException(nameof(gray));
        if (dctSize < reducedSize || dctSize <= 0 || reducedSize <= 0)
            throw new ArgumentOutOfRangeException(nameof(dctSize), "Sizes must be positive and dctSize >= reducedSize.");

        // Each coefficient of the reduced block takes one bit of the ulong, so 8x8 is the largest
        // block that fits.
        if (reducedSize * reducedSize > 64)
            throw new ArgumentException("reducedSize too large (would exceed 64 bits).");

        // Resize if necessary (resize on grayscale bitmap)
        SKBitmap resized;
        if (gray.Width != dctSize || gray.Height != dctSize)
        {
            var info = new SKImageInfo(dctSize, dctSize, SKColorType.Gray8, SKAlphaType.Opaque);
            resized = gray.Resize(info, SKFilterQuality.Medium) ?? throw new InvalidOperationException("Resize failed.");
        }
        else
        {
            resized = gray;
        }

        // Copy pixels into double[,] for processing
        var pixels = new double[dctSize, dctSize];
        using (var pixmap = resized.PeekPixels())
        {
            var span = pixmap.GetPixelSpan();
            var stride = pixmap.RowBytes;
            for (var y = 0; y < dctSize; y++)
            {
                var rowOff = y * stride;
                for (var x = 0; x < dctSize; x++)
                {
                    var idx = rowOff + x;
                    pixels[y, x] = span[idx];
                }
            }

            // Only the temporary resized copy is disposed; the caller's bitmap is left alone.
            if (!ReferenceEquals(resized, gray)) resized.Dispose();
        }

        // Prepare cosine tables
        var dct = new double[dctSize, dctSize];
        var twoN = 2.0 * dctSize;
        var factor = Math.PI / twoN;

        // Precompute cos tables for u and v
        var cosRow = new double[dctSize, dctSize]; // cos((2x+1) * u * factor)
        var cosCol = new double[dctSize, dctSize]; // cos((2y+1) * v * factor)
        for (var u = 0; u < dctSize; u++)
        for (var x = 0; x < dctSize; x++)
            cosRow[u, x] = Math.Cos((2 * x + 1) * u * factor);

        for (var v = 0; v < dctSize; v++)
        for (var y = 0; y < dctSize; y++)
            cosCol[v, y] = Math.Cos((2 * y + 1) * v * factor);

        // 2D DCT
        for (var u = 0; u < dctSize; u++)
        {
            var au = u == 0 ? 1.0 / Math.Sqrt(dctSize) : Math.Sqrt(2.0 / dctSize);
            for (var v = 0; v < dctSize; v++)
            {
                var av = v == 0 ? 1.0 / Math.Sqrt(dctSize) : Math.Sqrt(2.0 / dctSize);
                double sum = 0;
                // pixels was filled as [row, column], so inside this loop x walks rows and y walks
                // columns: u pairs with horizontal frequency and v with vertical.
                for (var x = 0; x < dctSize; x++)
                for (var y = 0; y < dctSize; y++)
                    sum += pixels[x, y] * cosRow[u, y] * cosCol[v, x];

                dct[u, v] = au * av * sum;
            }
        }

        // Reduce and threshold
        double sumLow = 0;
        var countLow = 0;
        for (var y = 0; y < reducedSize; y++)
        for (var x = 0; x < reducedSize; x++)
            if (!(y == 0 && x == 0))
            {
                // skip DC
                sumLow += dct[y, x];
                countLow++;
            }

        var meanLow = countLow > 0 ? sumLow / countLow : 0.0;

        ulong hash = 0;
        for (var y = 0; y < reducedSize; y++)
        for (var x = 0; x < reducedSize; x++)
        {
            // Bits are laid out row by row; with reducedSize 8, coefficient [1, 2] maps to bit 10.
            var bit = y * reducedSize + x;
            var cond = !(y == 0 && x == 0) && dct[y, x] > meanLow;
            if (cond) hash |= (ulong)1 << bit;
        }

        return hash;
    }

    /// <summary>
    /// Euclidean distance in the a*b* plane only; lightness L is dropped, so two greys of different
    /// brightness give about 0.
    /// </summary>
    public double GetCropChromaDelta(SKColor c1, SKColor c2)
    {
        var (_, a1, b1) = RgbToLab(c1);
        var (_, a2, b2) = RgbToLab(c2);
        var da = a1 - a2;
        var db = b1 - b2;
        return Math.Sqrt(da * da + db * db);
    }

    public int GetHammingDistance(ulong a, ulong b)
    {
        var x = a ^ b;
        var cnt = 0;
        // Each x &= x - 1 clears the lowest set bit, so the loop runs once per differing bit.
        // Example: 0b1011 XOR 0b0001 = 0b1010, two passes, distance 2.
        while (x != 0)
        {
            x &= (x - 1);
            cnt++;
        }

        return cnt;
    }

    private (int X, int Y)[] GetArchSpiroDeltaPoints(
        SKBitmap gray,
        double r0 = 3.0,
        double growthPerRadian = 1.0,
        double dTheta = 0.1)
    {
        if (gray == null) throw new ArgumentNullException(nameof(gray));
        if (gray.ColorType != SKColorType.Gray8)
            throw new ArgumentException("Bitmap must be 8-bit grayscale (Gray8).", nameof(gray));
        if (dTheta <= 0) throw new ArgumentOutOfRangeException(nameof(dTheta), "dTeta must be > 0");
        if (growthPerRadian <= 0) throw new ArgumentOutOfRangeException(nameof(growthPerRadian), "gPR must be > 0");

        var width = gray.Width;
        var height = gray.Height;

        if (width == 0 || height == 0) return Array.Empty<(int, int)>();


        // The division is on ints, so width 5 gives a centre of 2, not 2.5.
        double centerX = width / 2;
        double centerY = height / 2;

        // Only a capacity hint covering one full turn: with dTheta 0.3 it is ceil(20.94) + 1 = 22.
        var capacity = (int)Math.Ceiling((2d * Math.PI) / dTheta) + 1;
        var points = new List<(int X, int Y)>(capacity);
        int lastX = int.MinValue, lastY = int.MinValue; // sentinel

        double theta = 0;
        double radius;
        do
        {
            radius = r0 + growthPerRadian * theta;

            // Compute pixel coordinates (round to nearest, then convert to int)
            var x = (int)Math.Round(centerX + radius * Math.Cos(theta));
            var y = (int)Math.Round(centerY + radius * Math.Sin(theta));

            // Stop if out of bounds
            if (x < 0 || x >= width || y < 0 || y >= height) break;

            // Skip if same pixel as last added
            if (x != lastX || y != lastY)
            {
                points.Add((x, y));
                lastX = x;
                lastY = y;
            }

            theta += dTheta;
        } while (radius <= Math.Max(width, height) * 2);

        return points.ToArray();
    }

    private byte[] GetArchSpiroDeltaValues(SKBitmap gray, (int X, int Y)[] points)
    {
        if (gray == null) throw new ArgumentNullException(nameof(gray));
        if (points == null) throw new ArgumentNullException(nameof(points));
        if (gray.ColorType != SKColorType.Gray8)
            throw new ArgumentException("Bitmap must be 8-bit grayscale (Gray8).", nameof(gray));

        var width = gray.Width;
        var height = gray.Height;
        if (width == 0 || height == 0 || points.Length == 0) return Array.Empty<byte>();

        var pixmap = gray.PeekPixels();
        try
        {
            var span = pixmap.GetPixelSpan();
            var stride = pixmap.RowBytes;

            var output = new byte[points.Length];

            for (var i = 0; i < points.Length; i++)
            {
                var px = points[i].X;
                var py = points[i].Y;

                // inline bounds check (unsigned comparison trick)
                if ((uint)px < (uint)width && (uint)py < (uint)height)
                {
                    var offset = py * stride + px;
                    output[i] = span[offset];
                }
                else
                {
                    output[i] = 0;
                }
            }

            return output;
        }
        finally
        {
            pixmap.Dispose();
        }
    }

    private double[] GetMPointGridValues(SKBitmap gray)
    {
        double[] ExtractRegion(ReadOnlySpan<byte> s, int strideLoc, int sx, int sy, int rwi, int rhi)
        {
            var outLoc = new double[rwi * rhi];
            var idx = 0;
            for (var y = 0; y < rhi; y++)
            {
                var srcRowY = (sy + y);
                var srcRowXStart = srcRowY * strideLoc + sx;
                for (var x = 0; x < rwi; x++)
                    outLoc[idx++] = s[srcRowXStart + x];
            }

            return outLoc;
        }

        if (gray == null) throw new ArgumentNullException(nameof(gray));
        if (gray.ColorType != SKColorType.Gray8)
            throw new ArgumentException("Bitmap must be 8-bit grayscale (Gray8).", nameof(gray));

        var pixmap = gray.PeekPixels();
        try
        {
            var src = pixmap.GetPixelSpan();
            var stride = pixmap.RowBytes;

            var width = gray.Width;
            var height = gray.Height;

            var cropW = Math.Min(30, width);
            var cropH = Math.Min(30, height);

            // Example: width 100 gives cropW 30 and cropX min(70, 35) = 35; width 20 gives cropW
            // 20 and cropX 0.
            var cropX = Math.Max(0, Math.Min(width - cropW, width / 2 - cropW / 2));
            var cropY = Math.Max(0, Math.Min(height - cropH, height / 2 - cropH / 2));

            return ExtractRegion(src, stride, cropX, cropY, cropW, cropH);
        }
        finally
        {
            pixmap.Dispose();
        }
    }

    /// <summary>
    /// Converts sRGB to CIE Lab: undo the sRGB gamma, map linear RGB to XYZ, divide by the D65
    /// white point and apply the Lab curve. Alpha is ignored. Example: white (255, 255, 255) gives
    /// ratios of about 1, so L is about 100 and a and b are about 0.
    /// </summary>
    private (double L, double A, double B) RgbToLab(SKColor c)
    {
        const double xn = 0.950470;
        const double yn = 1.0;
        const double zn = 1.088830;

        double fx(double t)
        {
            if (t > 0.008856)
                return Math.Pow(t, 1d / 3d);

            return 7.787 * t + 4d / 29d;
        }

        double r = c.Red / 255d, g = c.Green / 255d, b = c.Blue / 255d;
        // Values at or below 0.04045 are on the linear part of the sRGB curve; the rest use the
        // 2.4 power.
        r = r > 0.04045 ? Math.Pow((r + 0.055) / 1.055, 2.4) : r / 12.92;
        g = g > 0.04045 ? Math.Pow((g + 0.055) / 1.055, 2.4) : g / 12.92;
        b = b > 0.04045 ? Math.Pow((b + 0.055) / 1.055, 2.4) : b / 12.92;

        double xr = r * 0.4124 + g * 0.3576 + b * 0.1805;
        double yr = r * 0.2126 + g * 0.7152 + b * 0.0722;
        double zr = r * 0.0193 + g * 0.1192 + b * 0.9505;

        xr /= xn;
        yr /= yn;
        zr /= zn;

        var fyR = fx(yr);
        var fxR = fx(xr);
        var fzR = fx(zr);
        var lLoc = 116.0 * fyR - 16.0;
        var aLoc = 500.0 * (fxR - fyR);
        var bLoc = 200.0 * (fyR - fzR);

        return (lLoc, aLoc, bLoc);
    }
}

/*
 * Declares image measures over grayscale bitmaps and hash helpers; GetHammingDistance counts the
 * differing bits between two 64-bit values, such as those GetPHash returns.
 */
using SkiaSharp;

namespace DCAndroidPort.Contracts.ImageCore
{
    internal interface IImageMath
    {
        (double TL, double TR, double Centre, double BL, double BR) GetFiveRegionAverages(SKBitmap gray, int windowSize = 10);
        double GetMpointDelta(SKBitmap gray);
        double[] GetCoeffsDCT1D(double[] data);
        double GetArchSpiroDelta(SKBitmap gray);
        ulong GetPHash(SKBitmap gray, int dctSize = 32, int reducedSize = 8);
        int GetHammingDistance(ulong a, ulong b);
        double GetCropChromaDelta(SKColor c1, SKColor c2);
    }
}

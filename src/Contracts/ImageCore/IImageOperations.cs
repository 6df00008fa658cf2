using SkiaSharp;

namespace DCAndroidPort.Contracts.ImageCore
{
    internal interface IImageOperations
    {
        /// <summary>
        /// Быстрый точный перевод в grayscale, с фиксированной высотой.
        /// targetWidth = 32..128: чем выше, тем точнее, но медленнее.
        /// </summary>
        SKBitmap ConvertToGrayScale(
            SKBitmap bitmap,
            int targetWidth = 100);

        bool TryParseHexColor(string hex, out byte r, out byte g, out byte b);

        /// <summary>
        /// Percent is the share of counted pixels for each color; quantBits bins each channel and
        /// pixels below alphaThreshold are skipped.
        /// </summary>
        IReadOnlyList<(SKColor Color, float Percent)> GetDomColors(
            SKBitmap bitmap,
            int colorCount = 5,
            int targetWidth = 200,
            int quantBits = 4,
            byte alphaThreshold = 8);

        SKColor GetCropRectAverageColor(SKBitmap bitmap);
    }
}

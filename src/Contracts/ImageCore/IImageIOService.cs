/*
 * Contract for loading a Java file asynchronously into a SkiaSharp bitmap or image.
 */
using Android.Content;
using Java.IO;
using SkiaSharp;


namespace DCAndroidPort.Contracts.ImageCore
{
    internal interface IImageIOService
    {
        Task<SKBitmap> LoadBitmapAsync(Java.IO.File file);
        Task<SKImage> LoadImageAsync(Java.IO.File file);
        Task<SKBitmap> LoadBitmapFromBufferAsync(Java.IO.File file);
    }
}

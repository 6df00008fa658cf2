/*
 * Decodes an image file into SkiaSharp objects in three ways: streaming a FileStream into the
 * decoder, letting SKData load the file by path, or reading all bytes and building an SKImage from
 * the encoded data. Each method throws IOException when decoding yields null.
 */
using DCAndroidPort.Contracts.ImageCore;

using SkiaSharp;

namespace DCAndroidPort.Services.ImageIO
{
    internal class SkiaImageIOService : IImageIOService
    {
        public async Task<SKBitmap> LoadBitmapAsync(Java.IO.File file)
        {
            using var stream = new FileStream(file.Path, FileMode.Open, FileAccess.Read, FileShare.Read, bufferSize: 4096, FileOptions.SequentialScan);
            using var skStream = new SKManagedStream(stream); // avoids copying to byte[]
            // The using declarations end with the method, so stream and skStream stay open until
            // the awaited background decode has finished.
            return await Task.Run(() => SKBitmap.Decode(skStream)).ConfigureAwait(false)
                ?? throw new IOException($"Failed to decode image: {file.Path}");
        }
        public Task<SKBitmap> LoadBitmapFromBufferAsync(Java.IO.File file)
        {
            string path = file.Path;

            return Task.Run(() =>
            {
                using var data = SKData.Create(path) ?? throw new IOException($"Failed to map image data: {path}");
                return SKBitmap.Decode(data) ?? throw new IOException($"Failed to decode image: {path}");
            });
        }
        public async Task<SKImage> LoadImageAsync(Java.IO.File file)
        {
            byte[] bytes = await System.IO.File.ReadAllBytesAsync(file.Path).ConfigureAwait(false);

            using var data = SKData.CreateCopy(bytes);
            return SKImage.FromEncodedData(data) ?? throw new IOException($"Failed to decode image: {file.Path}");
        }
    }
}

/*
 * Builds a cheap file fingerprint from the file length plus xxHash32 digests of two sampled
 * regions: 4 KB starting at offset 2 KB and the final 2 KB. Any exception is logged and makes the
 * result 0.
 */
using Serilog;
using System.IO.Hashing;

namespace DCAndroidPort.ScanUtilities
{
    internal static class FileCheck
    {
        internal static async Task<long> GetXhash(Java.IO.File file)
        {
            try
            {
                var filesize = file.Length();

                byte[] firstBytes;
                byte[] lastBytes;

                // Open the file stream
                using (var stream = new FileStream(file.Path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.SequentialScan))
                {
                    // Read 4KB starting at offset 2KB
                    stream.Seek(2048, SeekOrigin.Begin);
                    firstBytes = new byte[4096];
                    // When the file is shorter than the sampled range, the bytes past its end stay
                    // zero, so the hash also covers that zero padding.
                    await stream.ReadAsync(firstBytes.AsMemory(0, 4096));

                    // Read the last 2KB, or the whole file when it is shorter
                    stream.Seek(-Math.Min(2048, filesize), SeekOrigin.End);
                    lastBytes = new byte[2048];
                    await stream.ReadAsync(lastBytes.AsMemory(0, 2048));
                }

                uint firstHash = XxHash32.HashToUInt32(firstBytes);
                uint lastHash = XxHash32.HashToUInt32(lastBytes);

                // Each hash is below 2^32, so 2 * first + last stays below 3 * 2^32 and the sum
                // with filesize fits easily in a long.
                return 2L * firstHash + filesize + lastHash;
            }
            catch (Exception ex)
            {
                Log.Error($"Hash error for {file.Path}: {ex.Message}");
                return 0;
            }
        }
    }
}

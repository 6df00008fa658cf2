/*
 * Immutable progress report holding a percent and a file path, both set only through the internal
 * constructor.
 */
namespace DCAndroidPort.Models
{
    readonly struct ScanProgress
    {
        internal ScanProgress(int percent, string filePath)
        {
            Percent = percent;
            FilePath = filePath;
        }
        internal int Percent { get; }
        internal string FilePath { get; }
    }
}

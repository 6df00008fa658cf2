using DCAndroidPort.ContractImplementations;
using DCAndroidPort.Contracts;
using DCAndroidPort.Contracts.ImageCore;
using DCAndroidPort.Services.ImageIO;
using DCAndroidPort.Services.ImageOperations;

namespace DCAndroidPort.Utilities
{
    /// <summary>
    /// The one place the app's services are created; every screen shares these instances.
    /// </summary>
    internal static class ServicesContainer
    {
        public static IFileStorageContextService FileStorageContextService { get; } = new DBContextService();
        public static IGoogleBillingService GoogleBillingService { get; } = new GoogleBillingService();
        public static IImageIOService ImageIOService { get; } = new SkiaImageIOService();
        public static IImageOperations ImageOperations { get; } = new SkiaImageOperations();
        public static IImageMath ImageMath { get; } = new SkiaImageMathOperations();

        /// <summary>
        /// Replaced by the home screen each time it starts, which cancels a scan still running.
        /// </summary>
        public static CancellationTokenSource GlobalCancellationTokenSource { get; set; } = new CancellationTokenSource();
    }
}

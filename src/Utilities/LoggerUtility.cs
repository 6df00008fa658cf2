using Serilog;

namespace DCAndroidPort.Utilities
{
    internal static class LoggerUtility
    {
        /// <summary>
        /// Sends the app's log to one text file at the given path, appending to what is there.
        /// </summary>
        public static void ConfigureLogger(string path)
        {
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Information()
                .WriteTo.File(path)
                .CreateLogger();
        }

        /// <summary>
        /// Flushes and closes the log file; logging is silent until ConfigureLogger runs again.
        /// </summary>
        public static void CloseLogger()
        {
            Log.CloseAndFlush();
        }
    }
}

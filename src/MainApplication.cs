using Android.App;
using Android.Runtime;
using DCAndroidPort.Utilities;

namespace DCAndroidPort
{
    [Application]
    public class MainApplication : Application
    {
        public MainApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        /// <summary>
        /// Opens the app's log file before the first screen starts.
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();
            LoggerUtility.ConfigureLogger(FileUtility.LogFilePath);
        }
    }
}

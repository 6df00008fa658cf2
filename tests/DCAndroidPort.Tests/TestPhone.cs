/*
 * Gives each test its own phone on a fresh temporary folder tree, pointing the static Phone
 * settings at it and clearing TestStore. Start, StartHome and Do then drive the app by text
 * commands and return its screen dump, and Dispose stops the app and deletes the tree. Because
 * Phone and TestStore are static, test parallelization is turned off so two phones never share
 * them at once.
 */
using Android;
using Android.BillingClient.Api;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DCAndroidPort.Tests
{
    /// <summary>The phone on temporary folders, started and tapped as a user would.</summary>
    internal sealed class TestPhone : IDisposable
    {
        public string Root { get; } = Directory.CreateTempSubdirectory("dcphone").FullName;
        public string Storage => Path.Combine(Root, "storage");

        public TestPhone(int android = 13, bool sdCard = false, bool usb = false)
        {
            Phone.DataDir = Path.Combine(Root, "data");
            Phone.StorageDir = Storage;
            Phone.SdCardDir = sdCard ? Path.Combine(Root, "sdcard") : null;
            Phone.UsbDir = usb ? Path.Combine(Root, "usb") : null;
            Phone.AndroidVersion = android;
            // SD card and USB folders exist only when asked for; null ones are skipped.
            foreach (var dir in new[] { Phone.DataDir, Phone.StorageDir, Phone.SdCardDir, Phone.UsbDir }.Where(d => d != null))
            {
                Directory.CreateDirectory(dir);
            }
            TestStore.Clear();
        }

        /// <summary>Writes a file of the given bytes under a folder of the phone.</summary>
        public string Put(string relativePath, byte[] bytes, string root = null)
        {
            // root lets a file go on the SD card or USB drive instead of internal storage.
            var path = Path.Combine(root ?? Storage, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// Byte i is i*31 + seed*7 + i/97 cut to 8 bits; seed 1 starts 7, 38, 69. Seeds less than
        /// 256 apart differ at every position, as 7 times their gap is never a multiple of 256.
        /// </summary>
        public static byte[] Bytes(int size, int seed) => Enumerable.Range(0, size).Select(i => (byte)(i * 31 + seed * 7 + i / 97)).ToArray();

        public string Start()
        {
            // Output still queued from an earlier run is drained before the app starts.
            while (Phone.Output.TryDequeue(out _)) { }
            Phone.Start(typeof(Activities.HomeScreenActivity).Assembly);
            return Phone.Screen();
        }

        /// <summary>Starts the app and goes past the tutorial to the home screen.</summary>
        public string StartHome()
        {
            var screen = Start();
            return screen.Contains("== TutorialActivity ==") ? Do("tap skipButton") : screen;
        }

        public string Do(string command) => Phone.Command(command);

        public void Dispose()
        {
            // The app is stopped before the folders it uses are deleted.
            Phone.Stop();
            Directory.Delete(Root, true);
        }
    }
}

// Stand-in for the phone platform: the phone itself (its folders, its UI thread, its screen output).
using System.Collections.Concurrent;

namespace Android
{
    public static partial class Phone
    {
        public static string DataDir { get; set; } = Path.GetFullPath("phone/data");
        public static string StorageDir { get; set; } = Path.GetFullPath("phone/storage");
        public static string SdCardDir { get; set; }
        public static string UsbDir { get; set; }
        public static int AndroidVersion { get; set; } = 13;
        /// <summary>The SD card's volume id. On Android the card is /storage/&lt;uuid&gt;, so its app files folder split at '/' has
        /// the uuid at index 2; here the card is any folder, so its uuid is what that index holds for the card's files folder.</summary>
        public static string SdCardUuid => SdCardDir == null ? null : Path.Combine(SdCardDir, "Android").Split('/')[2];
        /// <summary>The all-files-access grant, kept in the data folder as Android keeps it across restarts.</summary>
        public static bool AllFilesAccess
        {
            get => File.Exists(Path.Combine(DataDir, "all_files_access"));
            set
            {
                var flag = Path.Combine(DataDir, "all_files_access");
                if (value) { Directory.CreateDirectory(DataDir); File.WriteAllText(flag, ""); } else File.Delete(flag);
            }
        }
        public static string UsbUuid => "5E6F-7A8B";

        /// <summary>Lines (toasts, system intents, crashes) printed since the last screen.</summary>
        public static readonly ConcurrentQueue<string> Output = new ConcurrentQueue<string>();

        public static void Print(string line)
        {
            Output.Enqueue(line);
        }

        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread uiThread;
        static int busy;
        static long lastPost = Environment.TickCount64;

        public static bool IsUiThread => Thread.CurrentThread == uiThread;
        public static bool IsRunning => uiThread != null;
        /// <summary>The app's assembly, loaded as Android loads an APK.</summary>
        public static System.Reflection.Assembly App { get; set; }

        public static void Post(Action action)
        {
            Interlocked.Increment(ref busy);
            lastPost = Environment.TickCount64;
            queue.Add(action);
        }

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public static void Run(Action action)
        {
            if (IsUiThread) { action(); return; }
            var done = new ManualResetEventSlim();
            Exception error = null;
            Post(() => { try { action(); } catch (Exception ex) { error = ex; } finally { done.Set(); } });
            done.Wait();
            if (error != null) throw error;
        }

        internal static void StartUiThread()
        {
            if (uiThread != null) return;
            uiThread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new UiContext());
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    try { action(); }
                    catch (Exception ex) { Android.Runtime.AndroidEnvironment.RaiseUnhandled(ex); Print("crash: " + ex); }
                    finally { Interlocked.Decrement(ref busy); lastPost = Environment.TickCount64; }
                }
            }) { IsBackground = true, Name = "ui" };
            uiThread.Start();
        }

        /// <summary>Waits until nothing is queued, no async void handler runs (but one waiting for a permission answer) and nothing was posted for a quiet time.</summary>
        public static void WaitIdle(int quietMs = 300, int timeoutMs = 120000)
        {
            var start = Environment.TickCount64;
            while (Environment.TickCount64 - start < timeoutMs)
            {
                if (Volatile.Read(ref busy) == 0 && (UiContext.Running == 0 || Xamarin.Essentials.Permissions.Asking) && Environment.TickCount64 - lastPost >= quietMs) return;
                Thread.Sleep(20);
            }
        }

        class UiContext : SynchronizationContext
        {
            internal static int Running;
            public override void Post(SendOrPostCallback d, object state) => Phone.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Phone.Run(() => d(state));
            public override void OperationStarted() => Interlocked.Increment(ref Running);
            public override void OperationCompleted() => Interlocked.Decrement(ref Running);
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}

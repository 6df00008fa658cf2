/*
 * Event payload carrying a clicked row's view and adapter position.
 */
using Android.Views;

namespace DCAndroidPort.Adapters
{
    public class ExtensionsAdapterClickEventArgs : EventArgs
    {
        public View View { get; set; }
        public int Position { get; set; }
    }
}

using Google.Android.Material.Dialog;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using Java.Interop;
using DCAndroidPort.Activities;
using Java.Util.Logging;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using Android.Graphics;
using DCAndroid.Data.Models;
using Android.Graphics.Drawables;
using Android.Database;
using static Android.InputMethodServices.Keyboard;
using Android.BillingClient.Api;
using Android.Opengl;



namespace DCAndroidPort.DataLayer
{
    /// <summary>
    /// Handler for the OK button of the upgrade dialog; it takes no arguments and returns nothing.
    /// </summary>
    internal delegate void UpgradeDialogControl_OkButtClick();
}

/*
 * Declares only a parameterless delegate returning nothing, so any matching method can be assigned
 * and invoked without arguments.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using DCAndroidPort.Activities;
using AndroidX.AppCompat.App;
using Android.Graphics;
using DCAndroid.Data.Models;
using Android.BillingClient.Api;



namespace DCAndroidPort.DataLayer
{
    internal delegate void UpgradeDialogControl_OkButtClick();
}

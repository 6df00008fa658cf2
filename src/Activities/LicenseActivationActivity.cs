/*
 * Screen where the user enters an email and a code to activate a license outside the store. The
 * activate button, or a keyboard Done, Send, Go or Enter action, sends both values to
 * SideloadLicenseService.ActivateAsync. The progress bar shows and the button stays disabled while
 * that call runs. The result's message appears as a toast, and a successful result closes the
 * screen. Handlers attached in OnCreate are removed in OnDestroy.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using DCAndroidPort.Utilities;

namespace DCAndroidPort.Activities;

[Activity(Label = "Activate License")]
public class LicenseActivationActivity : AppCompatActivity
{
    EditText? EmailEditText;
    EditText? CodeEditText;
    Button? ActivateButton;
    ProgressBar? ActivationProgress;
    ImageButton? BackButton;

    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        SupportActionBar?.Hide();
        SetContentView(Resource.Layout.activity_license_activation);

        EmailEditText = FindViewById<EditText>(Resource.Id.licenseEmailEditText);
        CodeEditText = FindViewById<EditText>(Resource.Id.licenseCodeEditText);
        ActivateButton = FindViewById<Button>(Resource.Id.btnActivateLicense);
        ActivationProgress = FindViewById<ProgressBar>(Resource.Id.activationProgress);
        BackButton = FindViewById<ImageButton>(Resource.Id.backHomeScreenButt);

        // Attached once in OnCreate and removed in OnDestroy, so each handler is attached at most
        // once.
        ActivateButton!.Click += ActivateButton_Click;
        BackButton!.Click += BackButton_Click;

        EmailEditText!.EditorAction += InputField_EditorAction;
        CodeEditText!.EditorAction += InputField_EditorAction;
    }

    protected override void OnDestroy()
    {
        ActivateButton!.Click -= ActivateButton_Click;
        BackButton!.Click -= BackButton_Click;

        EmailEditText!.EditorAction -= InputField_EditorAction;
        CodeEditText!.EditorAction -= InputField_EditorAction;
        base.OnDestroy();
    }

    void BackButton_Click(object? sender, EventArgs e) => Finish();

    void InputField_EditorAction(object? sender, TextView.EditorActionEventArgs e)
    {
        int actionId = (int)e.ActionId;

        // Soft-keyboard actions reuse the button's click path, so submit logic lives in one place.
        if (actionId == (int)Android.Views.InputMethods.ImeAction.Done || 
            actionId == (int)Android.Views.InputMethods.ImeAction.Send ||
            actionId == (int)Android.Views.InputMethods.ImeAction.Go)
        {
            ActivateButton!.PerformClick();
            e.Handled = true;
        }
        else if (e.Event != null && e.Event.Action == KeyEventActions.Down && e.Event.KeyCode == Keycode.Enter)
        {
            ActivateButton!.PerformClick();
            e.Handled = true;
        }
    }

    async void ActivateButton_Click(object? sender, EventArgs e)
    {
        // Values are captured before the await, so edits made during activation do not change this
        // request.
        string email = EmailEditText!.Text;
        string code = CodeEditText!.Text;

        // Disabled while the request runs so repeated taps cannot start overlapping activations.
        ActivateButton!.Enabled = false;
        ActivationProgress!.Visibility = ViewStates.Visible;

        var result = await SideloadLicenseService.ActivateAsync(email, code);

        ActivationProgress.Visibility = ViewStates.Gone;
        ActivateButton.Enabled = true;

        // Shown for success and failure alike, with the message text coming from the service
        // result.
        Toast.MakeText(this, result.Message, ToastLength.Long).Show();

        if (result.Success)
        {
            // On success the screen closes, and the home screen's OnStart calls
            // TryApplyLicenseAsync again.
            Finish();
        }
    }
}

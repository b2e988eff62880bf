/*
 * Gates the app behind a numeric PIN. Pressing Done on the keyboard or tapping the submit button
 * parses the field as a short and passes it to checkPassword. A match opens the main screen, and
 * any other value shows a toast.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

namespace GartenbahnReport
{
    /// <summary>
    /// MainLauncher makes this PIN screen the app's entry point, not MainActivity.
    /// </summary>
    [Activity(Label = "@string/app_name", MainLauncher = true)]
    public class PasswordActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_password);

            EditText passwordEditText = FindViewById<EditText>(Resource.Id.passwordEditText);
            Button submitButton = FindViewById<Button>(Resource.Id.submitButton);

            passwordEditText.EditorAction += (sender, e) =>
            {
                // Only the Done action triggers a check; other editor actions such as Next are
                // ignored.
                if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)
                {
                    // Check if EditText is empty
                    if (!string.IsNullOrEmpty(passwordEditText.Text))
                    {
                        // Non-digits or values outside -32768 to 32767 count as a wrong PIN.
                        checkPassword(short.TryParse(passwordEditText.Text, out short pin) ? pin : -1);
                    }
                }
            };

            submitButton.Click += (sender, e) =>
            {
                // Überprüfen, ob das Passwort eingegeben wurde
                if (passwordEditText.Text != "")
                {
                    // Uses the same parsing as the keyboard path, so both ways of submitting
                    // accept exactly the same inputs.
                    checkPassword(short.TryParse(passwordEditText.Text, out short pin) ? pin : -1);
                }
            };
        }

        private void checkPassword(int value)
        {
            int correctPassword = 2091;
            if (value == correctPassword)
            {
                StartActivity(new Intent(this, typeof(MainActivity)));
                // Finishing removes the PIN screen from the back stack, so Back from the main
                // screen leaves the app instead of returning here.
                Finish();
            }
            else
            {
                Toast.MakeText(this, "Falscher PIN-Code!", ToastLength.Short).Show();
            }
        }
    }
}

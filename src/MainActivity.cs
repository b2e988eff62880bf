/*
 * Shows the main screen, where a date is picked and the day's counts are either shown in a dialog
 * or printed as a cash-count sheet. Each button handler builds its own DataService, fetches the
 * data for the picked date and stops with a toast if the fetch throws. The statistics handler
 * formats the counts into an AlertDialog. The print handler puts the same counts into a fixed text
 * form and passes it to PosPrinterService, using the printer address read from the text field at
 * click time.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using System;
using Android.Content;
using Android.Runtime;

namespace GartenbahnReport
{
    /// <summary>
    /// Not the launcher activity; PasswordActivity starts it after a correct PIN.
    /// </summary>
    [Activity(Label = "@string/app_name")]
    public class MainActivity : Activity
    {
        /// <summary>
        /// Only wires up views and handlers here; no data is loaded until a button is tapped.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_main);

            DatePicker datePicker = FindViewById<DatePicker>(Resource.Id.datePicker);

            DateTime heute = DateTime.Now;
            // Android's DatePicker counts months from zero, so the month is lowered by one; for
            // example, month 3 from DateTime becomes picker month 2.
            datePicker.UpdateDate(heute.Year, heute.Month - 1, heute.Day);

            Button buttonStatistik = FindViewById<Button>(Resource.Id.buttonStatistik);
            Button buttonBeleg = FindViewById<Button>(Resource.Id.buttonBeleg);

            // The field is read only when printing, so an address typed after the screen opens is
            // still used on the next print.
            EditText IPText = FindViewById<EditText>(Resource.Id.IPTextView); 
            
            // Fetches the picked day's counts and shows them in a dialog; nothing is printed on
            // this path.
            buttonStatistik.Click += async delegate
            {
                // A new service, and with it a new HttpClient, is created on every click.
                DataService dataService = new DataService();
                GartenbahnData daten;
                try
                {
                    // Month + 1 turns the zero-based picker month back into the 1–12 range that
                    // the DateTime constructor requires.
                    daten = await dataService.GetGartenbahnDataAsync("API_PASSWORD_PLACEHOLDER", new DateTime(datePicker.Year, datePicker.Month + 1, datePicker.DayOfMonth));
                }
                catch (Exception ex)
                {
                    // A network or server error is shown as a toast instead of crashing the app.
                    Toast.MakeText(this, ex.Message, ToastLength.Short).Show();
                    // Returning here keeps the dialog code from running with no data.
                    return;
                }

                // Statistik anzeigen
                var dialogBuilder = new AlertDialog.Builder(this);
                // Builds the title as day.month.year without zero padding; day 5 with picker month
                // 2 gives "5.3." followed by the year.
                dialogBuilder.SetTitle("Statistik für den " + datePicker.DayOfMonth.ToString() + "." + (datePicker.Month + 1).ToString() + "." + datePicker.Year.ToString());
                // These labels differ from the printed sheet's: the blocks count is called 12er
                // Jetons here.
                dialogBuilder.SetMessage($"Verkaufte Jetons: {daten.VerkaufteJetons}\n" +
                                         $"Verkaufte 12er Jetons: {daten.VerkaufteBloecke}\n" +
                                         $"Kinder unter drei Jahren: {daten.KinderUnterDrei}");
                // The empty handler only closes the dialog.
                dialogBuilder.SetPositiveButton("Okay", (sender, args) => { });
                dialogBuilder.Show();
            };

            // The sheet is fetched and printed in one step; a failed fetch is shown before anything
            // reaches the printer.
            buttonBeleg.Click += async delegate
            {
                // Taken before the request, so the printed time is the moment of the click, not
                // when the response arrived; it is formatted in the device's current culture.
                DateTime requestDateTime = DateTime.Now;
                DataService dataService = new DataService();
                GartenbahnData daten;
                try
                {
                    // Same request as the statistics button, so both views show the same counts
                    // for a given date.
                    daten = await dataService.GetGartenbahnDataAsync("API_PASSWORD_PLACEHOLDER", new DateTime(datePicker.Year, datePicker.Month + 1, datePicker.DayOfMonth));
                }
                catch (Exception ex)
                {
                    // On failure the handler returns before the sheet is built, so the printer is
                    // never contacted.
                    Toast.MakeText(this, ex.Message, ToastLength.Short).Show();
                    return;
                }

                // The sheet starts with the timestamp and the three counts, then blank rows for
                // each denomination from 200 euro down to 1 cent, then subtotal, change, total and
                // signature lines, which are filled in by hand after printing.
                string berichtText = $"Datum und Uhrzeit: {requestDateTime}\n" +
                    "GARTENBAHN\n\n" +
                    $"Verkaufte Jetons: {daten.VerkaufteJetons}\n" +
                    $"Verkaufte Bloecke: {daten.VerkaufteBloecke}\n" +
                    $"Kinder unter drei: {daten.KinderUnterDrei}\n\n\n" +
                    "_______________________________________________  \n" +
                    "_______________________________________________  \n" +
                    "_______________________________________________ \n" +
                    "                                      \n" +
                    "                                      \n" +
                    "__________x 200 EURO = ________________________ \n" +
                    "                                      \n" +
                    "                                      \n" +
                    "__________x 100 EURO = ________________________ \n" +
                    "                                      \n" +
                    "                                      \n" +
                    "__________x 50 EURO = _________________________ \n" +
                    "                                      \n" +
                    "                                      \n" +
                    "__________x 20 EURO = _________________________ \n" +
                    "                                      \n" +
                    "                                      \n" +
                    "__________x 10 EURO = _________________________ \n" +
                    "                                      \n" +
                    "                                      \n" +
                    "__________x 5 EURO = __________________________ \n" +
                    "                                      \n" +
                    "                                      \n" +
                    "__________x 2 EURO = __________________________ \n" +
                    "                                      \n" +
                    "                                      \n" +
                    "__________x 1 EURO = __________________________ \n" +
                    "                                      \n" +
                    "                                      \n" +
                    "__________x 50 CENT = _________________________ \n" +
                    "                                      \n" +
                    "                                      \n" +
                    "__________x 20 CENT = _________________________ \n" +
                    "                                      \n" +
                    "                                      \n" +
                    "__________x 10 CENT = _________________________ \n" +
                    "                                      \n" +
                    "                                      \n" +
                    "__________x 5 CENT = __________________________ \n" +
                    "                                      \n" +
                    "                                      \n" +
                    "__________x 2 CENT = __________________________ \n" +
                    "                                      \n" +
                    "                                      \n" +
                    "__________x 1 CENT = __________________________ \n" +
                    "                                      \n" +
                    "_______________________________________________  \n" +
                    "                                      \n" +
                    "                                      \n" +
                    "      ZWISCHENSUMME: __________________________ \n" +
                    "                                      \n" +
                    "                                      \n" +
                    "      WECHSELGELD:   __________________________ \n" +
                    "                                      \n" +
                    "                                      \n" +
                    "      ENDSUMME:      __________________________ \n" +
                    "                                      \n" +
                    "                                      \n" +
                    "      UNTERSCHRIFT:  __________________________ \n" +
                    "_______________________________________________  \n" +
                    "_______________________________________________  \n" +
                    "_______________________________________________ \n" +
                    "\n";

                // Uses the default port 9100; PrintText catches its own errors and writes them
                // only to the console, so a failed print shows nothing on screen.
                PosPrinterService printerService = new PosPrinterService(IPText.Text);
                printerService.PrintText(berichtText);
            };

        }
    }
}

/*
 * Runs the app as its own process on the console device, feeds it commands and checks the printed
 * screens, toasts and dialogs. The fixture starts the report service replacement once for the
 * whole test class. Apps started later inherit GARTENBAHN_API_URL from this process, so the one
 * test that redirects it restores it in finally. Printer tests accept a single job on a loopback
 * TcpListener and compare its bytes, ESC/POS codes included. DataService and PosPrinterService are
 * also called directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace GartenbahnReport.Tests
{
    /// <summary>
    /// Starts the report service replacement on a free loopback port with the tests' own sales
    /// lines, and points GARTENBAHN_API_URL at it for the tests and the apps they start.
    /// </summary>
    public sealed class ReportServerFixture : IDisposable
    {
        private readonly Process _server;

        public ReportServerFixture()
        {
            // For 2026-03-05 the server sums jeton_count 4 + 3 = 7, sold_blocks 2 and
            // child_under_three 1, the figures the Statistik and Beleg tests expect. The line of
            // 50 on 2026-03-06 must drop out through the date prefix.
            string sales = Path.GetTempFileName();
            File.WriteAllLines(sales, new[]
            {
                "2026-03-05 10:00,jeton_count,4",
                "2026-03-05 11:30,jeton_count,3",
                "2026-03-05 12:00,sold_blocks,2",
                "2026-03-05 13:15,child_under_three,1",
                "2026-03-06 10:00,jeton_count,50",
            });
            string url = "http://127.0.0.1:" + GartenbahnReportTests.FreePort();
            // --Password and --Sales become the server's Password and Sales settings. The
            // Statistik test passes only when this password equals the one the app sends.
            _server = Process.Start(new ProcessStartInfo("dotnet", new[] { Path.Combine(AppContext.BaseDirectory, "ReportServer.dll"), "--urls", url, "--Password", "API_PASSWORD_PLACEHOLDER", "--Sales", sales }) { RedirectStandardOutput = true });
            ManualResetEventSlim ready = new ManualResetEventSlim();
            // Readiness is taken from ASP.NET Core's "Now listening on" log line on standard
            // output. If it does not appear within 60 seconds, the fixture fails.
            _server.OutputDataReceived += (sender, e) => { if (e.Data?.Contains("Now listening on") == true) ready.Set(); };
            _server.BeginOutputReadLine();
            Assert.True(ready.Wait(TimeSpan.FromSeconds(60)));
            Environment.SetEnvironmentVariable("GARTENBAHN_API_URL", url);
        }

        public void Dispose() => _server.Kill();
    }

    public class GartenbahnReportTests : IClassFixture<ReportServerFixture>
    {
        private static readonly string[] Pin = { "type passwordEditText 2091", "click submitButton" };

        [Fact]
        public void PinOpensTheReportScreenFor2091Only()
        {
            // Exactly three wrong-PIN toasts must appear across these commands, and MainActivity
            // must never start.
            string wrong = RunApp("type passwordEditText 1234", "click submitButton", "type passwordEditText", "click submitButton", "type passwordEditText 99999", "click submitButton", "done passwordEditText");
            Assert.Equal(3, Regex.Matches(wrong, "Toast: Falscher PIN-Code!").Count);
            Assert.DoesNotContain("MainActivity", wrong);

            // The click and the done key both open the report screen, and 02091 with a leading
            // zero is accepted too.
            foreach (string output in new[] { RunApp(Pin), RunApp("type passwordEditText 02091", "done passwordEditText") })
            {
                Assert.DoesNotContain("Toast", output);
                // The PIN screen is finished, so MainActivity is all that runs.
                Assert.EndsWith("== Gartenbahn Report: MainActivity\ndatePicker: " + DateTime.Now.ToString("yyyy-MM-dd") + "\nIPTextView: \nbuttonStatistik: Statistik\nbuttonBeleg: Beleg drucken\n", output);
            }
        }

        [Fact]
        public void StatistikShowsTheSumsOfThePickedDay()
        {
            // The dialog title shows the day without leading zeros, 5.3.2026, and the counts 7, 2
            // and 1 come from the fixture's sales lines.
            string output = RunApp(Pin.Append("date datePicker 2026-03-05").Append("click buttonStatistik").ToArray());
            Assert.EndsWith("-- Statistik für den 5.3.2026\nVerkaufte Jetons: 7\nVerkaufte 12er Jetons: 2\nKinder unter drei Jahren: 1\n[Okay]\n", output);

            // With the report service unreachable, both buttons show the error and the app goes on.
            string url = Environment.GetEnvironmentVariable("GARTENBAHN_API_URL");
            // FreePort closes its listener again, so nothing answers on this address and every
            // request fails to connect.
            Environment.SetEnvironmentVariable("GARTENBAHN_API_URL", "http://127.0.0.1:" + FreePort());
            string failed;
            try { failed = RunApp(Pin.Append("click buttonStatistik").Append("click buttonBeleg").ToArray()); }
            finally { Environment.SetEnvironmentVariable("GARTENBAHN_API_URL", url); }
            // RunApp also asserts exit code 0, so both failures must leave the app running to the
            // quit command.
            Assert.Equal(2, Regex.Matches(failed, "Toast: ").Count);
        }

        [Fact]
        public async Task WrongPasswordThrows()
        {
            // Assert.ThrowsAsync matches the exact type, so a subclass of Exception would fail
            // this test.
            Exception error = await Assert.ThrowsAsync<Exception>(() => new DataService().GetGartenbahnDataAsync("falsch", new DateTime(2026, 3, 5)));
            Assert.Equal("Fehler beim Abrufen der Daten.", error.Message);
        }

        [Fact]
        public void BelegSendsTheDaysSheetToThePrinter()
        {
            // Only the IP is typed into the app, so the job reaches this listener only on port
            // 9100, and the test fails if that port is taken.
            TcpListener printer = new TcpListener(IPAddress.Loopback, 9100);
            printer.Start();
            RunApp(Pin.Concat(new[] { "date datePicker 2026-03-05", "type IPTextView 127.0.0.1", "click buttonBeleg" }).ToArray());
            // RunApp returns after the app has exited, so the job is already pending here.
            byte[] job = Receive(printer);

            Assert.Contains("GARTENBAHN\n\nVerkaufte Jetons: 7\nVerkaufte Bloecke: 2\nKinder unter drei: 1\n", Encoding.Latin1.GetString(job));
            // The job ends with two line feeds and then GS V 66 0; an m of 66 takes the fourth
            // byte n, here 0.
            Assert.Equal(new byte[] { 0x0A, 0x0A, 0x1D, 0x56, 66, 0x00 }, job[^6..]);
        }

        [Fact]
        public void PrintReceiptPrintsARowPerNoteAndCoinThenTheSums()
        {
            // The invariant culture prints decimals with a point and uses ¤ as its currency
            // symbol, so 162.5m shows as ¤162.50.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            TcpListener printer = new TcpListener(IPAddress.Loopback, 0);
            printer.Start();
            new PosPrinterService("127.0.0.1", ((IPEndPoint)printer.LocalEndpoint).Port).PrintReceipt(
                new Dictionary<string, int> { { "50", 2 }, { "20", 3 } }, new Dictionary<string, int> { { "2", 4 }, { "0,50", 1 } }, 162.5m, 50m, 112.5m);
            byte[] receipt = Receive(printer);

            Assert.Equal(new byte[] { 0x1B, 0x40, 0x0A }, receipt[..3]);
            Assert.Equal(new byte[] { 0x0A, 0x1D, 0x56, 66, 0x00 }, receipt[^5..]);
            // The slice 3..^4 drops ESC @ with its line feed at the start and the four cut bytes
            // at the end. This keeps the last line feed, so each line splits off cleanly.
            string[] lines = Encoding.Latin1.GetString(receipt[3..^4]).Split('\n');
            // The rows follow insertion order, notes before coins. The value is padded to six
            // characters and the count right-aligned in two, so "50" with 2 gives "| 50     x  2
            // EURO =".
            Assert.Equal(new[] { "| 50     x  2 EURO =", "| 20     x  3 EURO =", "| 2      x  4 EURO =", "| 0,50   x  1 EURO =" }, lines[..4].Select(line => line[..20]));
            Assert.StartsWith("+----", lines[4]);
            Assert.Equal(new[] { "| Zwischensumme", "| Wechselgeld", "| Endsumme" }, lines[5..8].Select(line => line.Split(" = ")[0]));
            // "| Zwischensumme = ¤162.50" splits into "|", "Zwischensumme", "=" and "¤162.50", so
            // index 3 is the amount. The three sums are printed as passed, not computed from the
            // rows.
            Assert.Equal(new[] { "¤162.50", "¤50.00", "¤112.50" }, lines[5..8].Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries)[3]));
        }

        [Fact]
        public void PrintTextWhereNothingListensReturns()
        {
            // The test passes only if PrintText returns without throwing when the connection is
            // refused.
            new PosPrinterService("127.0.0.1", FreePort()).PrintText("Beleg");
        }

        /// <summary>
        /// Port 0 lets the system pick a free port, which is released again on Stop. A later bind
        /// to it is therefore not reserved against other processes.
        /// </summary>
        internal static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // Runs the app on the console device with these commands, as piped input would.
        private static string RunApp(params string[] commands)
        {
            // UTF-8 output keeps "für" and "¤" intact for the string comparisons.
            ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "GartenbahnReport.dll")) { RedirectStandardInput = true, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 };
            using Process app = Process.Start(start);
            // quit ends the device loop, and closing input would end it anyway, since ReadLine
            // then returns null.
            app.StandardInput.Write(string.Join("\n", commands) + "\nquit\n");
            app.StandardInput.Close();
            // Output is read to the end before WaitForExit, so a full pipe cannot block the app
            // from exiting.
            string output = app.StandardOutput.ReadToEnd();
            app.WaitForExit();
            Assert.Equal(0, app.ExitCode);
            return output;
        }

        // Takes the one job that reached the listener, then stops it.
        private static byte[] Receive(TcpListener printer)
        {
            // The sender has already finished, so no waiting is done; Pending must be true at
            // once.
            Assert.True(printer.Pending());
            using (TcpClient client = printer.AcceptTcpClient())
            {
                MemoryStream job = new MemoryStream();
                client.GetStream().CopyTo(job);
                printer.Stop();
                return job.ToArray();
            }
        }
    }
}

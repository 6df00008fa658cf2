using System.Diagnostics;
using System.Net.Sockets;
using Android.BillingClient.Api;

namespace DCAndroidPort.Tests
{
    /// <summary>The licence state at launch, the store purchase and the licence activation screen, as a user meets them.</summary>
    public class LicenseTests
    {
        const string OneTime = "dc_prime_one_time_purchase";

        [Fact]
        public void LaunchIsUnlicensedUntilTheStoreHoldsAPurchase()
        {
            using var phone = new TestPhone();
            var screen = phone.StartHome();
            Assert.Contains("apptitletxtview TextView \"Duplicates Cleaner\"", screen);

            phone.Do("tap home_options_rcv 4");
            screen = phone.Do("dialog positive");
            Assert.Contains("== sheet UpgradeDialogFragment ==", screen);
            // With no product in the store the price reads NA; the second test adds one at $4.99.
            Assert.Contains("buybuttonTextView TextView \"Buy NA\"", screen);

            // The stand-in store sells nothing: Buy ends unpaid.
            screen = phone.Do("tap btnBuy");
            Assert.DoesNotContain("== sheet", screen);
            Assert.DoesNotContain("== dialog ==", screen);
            screen = phone.Do("tap home_options_rcv 4");
            Assert.Contains("title: Prime feature", screen);

            Android.Phone.Stop();
            // The purchase is added while the app is stopped, so the next Start sees it.
            TestStore.AddPurchase(OneTime, "inapp");
            screen = phone.Start();
            Assert.Contains("apptitletxtview TextView \"Duplicates Cleaner Prime\"", screen);

            phone.Do("tap home_options_rcv 6");
            // Once the app is licensed, picking row 1 of the settings row 3 list shows Same name
            // with no Prime prompt.
            phone.Do("tap scr_Settings_SettingsOptions_RecyclerView 3");
            screen = phone.Do("tap recyclerView 1");
            Assert.Contains("optionText TextView \"Same name\"", screen);
            Assert.DoesNotContain("Prime feature", screen);
        }

        [Fact]
        public void BuyingTheProductLicensesTheApp()
        {
            using var phone = new TestPhone();
            TestStore.AddProduct(OneTime, "inapp", "$4.99");
            phone.StartHome();

            phone.Do("tap home_options_rcv 5");
            var screen = phone.Do("dialog positive");
            Assert.Contains("Scan apps (APK files) and your own file types", screen);
            Assert.Contains("buybuttonTextView TextView \"Buy $4.99\"", screen);
            screen = phone.Do("tap btnLater");
            Assert.DoesNotContain("== sheet", screen);

            phone.Do("tap home_options_rcv 5");
            phone.Do("dialog positive");
            screen = phone.Do("tap btnBuy");
            // A paid Buy shows a thank-you dialog; its positive button opens a VIEW intent, and
            // tile 4 then opens the scanner.
            Assert.Contains("title: Thank you!", screen);

            screen = phone.Do("dialog positive");
            Assert.Contains("system: VIEW", screen);
            screen = phone.Do("tap home_options_rcv 4");
            Assert.Contains("== ScannerPageActivity ==", screen);

            // The purchase was acknowledged, so the next start is licensed by the store.
            Android.Phone.Stop();
            screen = phone.Start();
            Assert.Contains("apptitletxtview TextView \"Duplicates Cleaner Prime\"", screen);
        }

        [Fact]
        public void ActivationShowsTheServersAnswerAndKeepsTheScreen()
        {
            using var phone = new TestPhone();
            phone.StartHome();
            phone.Do("tap home_options_rcv 4");
            var screen = phone.Do("dialog negative");
            Assert.Contains("== LicenseActivationActivity ==", screen);
            phone.Do("type licenseEmailEditText user@example.com");
            phone.Do("type licenseCodeEditText ABCD-1234");

            screen = phone.Do("tap btnActivateLicense");
            // No server is running yet, so activation fails with the unreachable toast.
            Assert.Contains("toast: The licence server could not be reached.", screen);

            using (LicenseServer.Start())
            {
                screen = phone.Do("tap btnActivateLicense");
                Assert.Contains("toast: This activation code is not valid.", screen);
                // Enter on the email field runs the same activation as the button.
                screen = phone.Do("enter licenseEmailEditText");
                Assert.Contains("toast: This activation code is not valid.", screen);
            }
            // After a refusal the screen stays open, keeps both fields, re-enables its controls
            // and hides the progress bar.
            Assert.Contains("== LicenseActivationActivity ==", screen);
            Assert.Contains("licenseEmailEditText EditText \"user@example.com\"", screen);
            Assert.Contains("licenseCodeEditText EditText \"ABCD-1234\"", screen);
            Assert.DoesNotContain("(disabled)", screen);
            Assert.DoesNotContain("activationProgress", screen);

            screen = phone.Do("tap backHomeScreenButt");
            Assert.Contains("apptitletxtview TextView \"Duplicates Cleaner\"", screen);
        }

        /// <summary>The licence server stand-in, run from its build output beside these tests, as the README starts it.</summary>
        sealed class LicenseServer : IDisposable
        {
            readonly Process process;

            LicenseServer(Process process) => this.process = process;

            public static LicenseServer Start()
            {
                // Finds the server next to these tests by swapping the project folder in the base
                // directory: .../tests/DCAndroidPort.Tests/bin/... becomes
                // .../stubs/LicenseServer/bin/..., so both projects need the same output layout.
                var dll = Path.Combine(AppContext.BaseDirectory.Replace(Path.Combine("tests", "DCAndroidPort.Tests"), Path.Combine("stubs", "LicenseServer")), "LicenseServer.dll");
                var info = new ProcessStartInfo("dotnet", $"\"{dll}\"") { RedirectStandardOutput = true, RedirectStandardError = true };
                var server = new LicenseServer(Process.Start(info));
                // Reading both redirected streams in the background keeps their pipes drained, so
                // the server never blocks on a full output buffer.
                server.process.BeginOutputReadLine();
                server.process.BeginErrorReadLine();
                // Polls every 200 ms for up to 30000 ms, about 150 tries, and stops early if the
                // process has exited; 5080 is the port the server binds when given no urls.
                for (var waited = 0; waited < 30000 && !server.process.HasExited; waited += 200)
                {
                    try
                    {
                        using var probe = new TcpClient("127.0.0.1", 5080);
                        return server;
                    }
                    catch (SocketException)
                    {
                        Thread.Sleep(200);
                    }
                }
                server.Dispose();
                throw new InvalidOperationException("The licence server did not answer on 127.0.0.1:5080.");
            }

            public void Dispose()
            {
                // Kill(true) ends the whole process tree started by dotnet, and WaitForExit waits
                // until it is gone before the handle is released.
                process.Kill(true);
                process.WaitForExit();
                process.Dispose();
            }
        }
    }
}

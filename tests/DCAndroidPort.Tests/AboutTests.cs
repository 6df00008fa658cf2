/*
 * Opens the About screen from the eighth home option row (index 7) and checks its name and
 * version. It then taps each option row and checks what follows: the upgrade sheet, a VIEW intent
 * with an address, or a dialog whose positive button opens another address. The second test puts a
 * Prime purchase into TestStore before launch, so the title gains Prime and the upgrade row is
 * gone, leaving row 0 to open the help article.
 */
using Android.BillingClient.Api;

namespace DCAndroidPort.Tests
{
    public class AboutTests
    {
        const string Rows = "about_options_recyclerView";

        [Fact]
        public void OptionRowsDoWhatTheirIdsSay()
        {
            using var phone = new TestPhone();
            phone.StartHome();
            var screen = phone.Do("tap home_options_rcv 7");
            Assert.Contains("About_AppName TextView \"Duplicates Cleaner\"", screen);
            Assert.Matches("aboutVersion TextView \".*4\\.2\\.2\"", screen);

            Assert.Contains("== sheet UpgradeDialogFragment ==", phone.Do($"tap {Rows} 0"));
            phone.Do("back");
            Assert.Contains("system: VIEW https://helpdesk.example/kb/article/13/scan-for-duplicates", phone.Do($"tap {Rows} 1"));
            Assert.Contains("system: VIEW https://www.microsoft.com/en-us/p/duplicates-cleaner/", phone.Do($"tap {Rows} 3"));
            Assert.Contains("system: VIEW https://vendor.example/blog/category/duplicates-cleaner/", phone.Do($"tap {Rows} 4"));
            // Appending a newline makes the check match the bare helpdesk address at the end of a
            // line, not a longer address that starts with it.
            Assert.Contains("system: VIEW https://helpdesk.example/\n", phone.Do($"tap {Rows} 5") + "\n");

            screen = phone.Do($"tap {Rows} 2");
            Assert.Contains("title: Try PDF Jack", screen);
            Assert.Contains("system: VIEW https://apps.microsoft.com/store/detail/pdf-jack/", phone.Do("dialog positive"));

            Assert.Contains("== HomeScreenActivity ==", phone.Do("tap AboutBackButtonId"));
        }

        [Fact]
        public void LicensedShowsPrimeAndNoUpgradeRow()
        {
            using var phone = new TestPhone();
            // The purchase must be in the store before StartHome, because the title already reads
            // Prime at launch.
            TestStore.AddPurchase("dc_prime_one_time_purchase", "inapp");
            Assert.Contains("apptitletxtview TextView \"Duplicates Cleaner Prime\"", phone.StartHome());

            var screen = phone.Do("tap home_options_rcv 7");
            Assert.Contains("About_AppName TextView \"Duplicates Cleaner Prime\"", screen);
            Assert.DoesNotContain("Upgrade to Prime", screen);
            Assert.Contains("system: VIEW https://helpdesk.example/kb/", phone.Do($"tap {Rows} 0"));
        }
    }
}

/*
 * Reads dialogs, sheets, toggles and chosen options from the screen dumps after tapping through
 * the home tiles and Settings with raw Do commands. Licensed gives a phone at home with the Prime
 * purchase in the store, and Count tallies how often a marker appears in a dump. Several tests
 * stop and restart the app on the same TestPhone to show that a choice survives a restart.
 */
using Android.BillingClient.Api;

namespace DCAndroidPort.Tests
{
    /// <summary>The home tiles, the Settings screen and its sheets, as a user meets them.</summary>
    public class SettingsTests
    {
        /// <summary>
        /// Element name of the Settings list, whose rows 0 and 1 are toggles and rows 2 to 4 open
        /// the location, algorithm and size sheets.
        /// </summary>
        const string Rows = "scr_Settings_SettingsOptions_RecyclerView";

        static TestPhone Licensed()
        {
            var phone = new TestPhone();
            // The purchase comes after the constructor because the constructor clears TestStore.
            TestStore.AddPurchase("dc_prime_one_time_purchase", "inapp");
            phone.StartHome();
            return phone;
        }

        [Fact]
        public void HomeTilesAskForPrimeAndOpenSettingsAndAbout()
        {
            using var phone = new TestPhone();
            var screen = phone.StartHome();
            Assert.Contains("apptitletxtview TextView \"Duplicates Cleaner\"", screen);

            // Tile 5 without a licence offers the upgrade, and accepting opens the upgrade sheet.
            screen = phone.Do("tap home_options_rcv 5");
            Assert.Contains("positive: Yes, upgrade!", screen);
            screen = phone.Do("dialog positive");
            Assert.Contains("== sheet UpgradeDialogFragment ==", screen);
            phone.Do("back");

            // Declining the dialog of tile 4 opens licence activation.
            phone.Do("tap home_options_rcv 4");
            Assert.Contains("== LicenseActivationActivity ==", phone.Do("dialog negative"));
            phone.Do("back");

            Assert.Contains("== SettingsActivity ==", phone.Do("tap home_options_rcv 6"));
            Assert.Contains("== HomeScreenActivity ==", phone.Do("tap scr_Settings_back_Button"));
            Assert.Contains("== AboutActivity ==", phone.Do("tap home_options_rcv 7"));
        }

        [Fact]
        public void TogglesFlipPersistAndRuleScanAndDelete()
        {
            using var phone = new TestPhone();
            var bytes = TestPhone.Bytes(9000, 1);
            phone.Put("DCIM/a.jpg", bytes);
            var b = phone.Put("DCIM/b.jpg", bytes);
            // Access is granted before start so the later scan goes straight to results.
            Android.Phone.AllFilesAccess = true;
            phone.StartHome();
            var screen = phone.Do("tap home_options_rcv 6");
            // Both toggles start on.
            Assert.Equal(2, Count(screen, "settingImage ImageView @ic_toggle_on"));

            phone.Do($"tap {Rows} 0");
            screen = phone.Do($"tap {Rows} 1");
            Assert.Equal(2, Count(screen, "settingImage ImageView @ic_toggle_off"));

            // Restarting on the same data folder shows the off state was stored.
            Android.Phone.Stop();
            phone.Start();
            screen = phone.Do("tap home_options_rcv 6");
            Assert.Equal(2, Count(screen, "settingImage ImageView @ic_toggle_off"));

            phone.Do("tap scr_Settings_back_Button");
            screen = phone.Do("tap home_options_rcv 0");
            Assert.Contains("Found 1 duplicate sets", screen);
            // With both toggles off, no row is checked after the scan.
            Assert.Equal(2, Count(screen, "@ic_checkbox_unchecked"));

            phone.Do("tap dupesRecyclerView 2 imgCheckbox");
            screen = phone.Do("tap DeleteButton");
            // Item 2 is the second file; with the toggles off, delete runs without a confirm
            // dialog and leaves one file in DCIM.
            Assert.DoesNotContain("== dialog ==", screen);
            Assert.Contains("toast: The selected files were deleted.", screen);
            Assert.Single(Directory.GetFiles(Path.GetDirectoryName(b)));
        }

        [Fact]
        public void UnlicensedChoicesFallBackAndOfferTheUpgrade()
        {
            using var phone = new TestPhone();
            phone.StartHome();
            phone.Do("tap home_options_rcv 6");
            // Without a licence, algorithm choice 1 raises a Prime dialog and the shown choice
            // stays Same content.
            phone.Do($"tap {Rows} 3");
            var screen = phone.Do("tap recyclerView 1");
            Assert.Contains("title: Prime feature", screen);
            Assert.Contains("optionText TextView \"Same content\"", screen);
            Assert.Contains("== sheet UpgradeDialogFragment ==", phone.Do("dialog positive"));
            phone.Do("back");

            Assert.Contains("title: Prime feature", phone.Do("tap scr_Settings_AddCustomFilter_Button"));
        }

        [Fact]
        public void LicensedChoicesAreStoredAndShown()
        {
            using var phone = Licensed();
            phone.Do("tap home_options_rcv 6");

            phone.Do($"tap {Rows} 2");
            // No SD card was set up, so choosing it warns, and accepting falls back to internal
            // storage.
            var screen = phone.Do("tap recyclerView 1");
            Assert.Contains("title: SD card not found", screen);
            Assert.Contains("optionText TextView \"Internal storage\"", phone.Do("dialog positive"));

            phone.Do($"tap {Rows} 3");
            screen = phone.Do("tap recyclerView 4");
            Assert.Contains("optionText TextView \"Similar appearance (pictures)\"", screen);
            // The similar-pictures dialog shows only the first time; picking the same choice again
            // opens none.
            Assert.Contains("title: Similar pictures", screen);
            phone.Do("dialog negative");
            phone.Do($"tap {Rows} 3");
            Assert.DoesNotContain("== dialog ==", phone.Do("tap recyclerView 4"));

            phone.Do($"tap {Rows} 4");
            // Size choice 1 is checked after the restart as "Skip files up to 1 MB".
            phone.Do("tap recyclerView 1");

            Android.Phone.Stop();
            phone.Start();
            screen = phone.Do("tap home_options_rcv 6");
            Assert.Contains("optionText TextView \"Similar appearance (pictures)\"", screen);
            Assert.Contains("optionText TextView \"Skip files up to 1 MB\"", screen);
        }

        [Fact]
        public void CustomExtensionsAreAddedCheckedKeptAndDeleted()
        {
            using var phone = Licensed();
            phone.Do("tap home_options_rcv 6");
            phone.Do("tap scr_Settings_AddCustomFilter_Button");
            phone.Do("type customExtensionEditText JPG,HEIF");
            var screen = phone.Do("tap btnSave");
            Assert.Contains("featureText TextView \"JPG\"", screen);
            Assert.Contains("featureText TextView \"HEIF\"", screen);

            // A trailing comma fails the format check, and the two saved extensions stay.
            phone.Do("type customExtensionEditText JPG,");
            screen = phone.Do("tap btnSave");
            Assert.Contains("errorTextBlock TextView \"Please enter correct format (ex: JPG,HEIF)\"", screen);
            Assert.Equal(2, Count(screen, "featureText"));

            phone.Do("back");
            screen = phone.Do("tap scr_Settings_AddCustomFilter_Button");
            Assert.Equal(2, Count(screen, "featureText"));
            // Row 0 is JPG, the first saved; its removal persists after reopening.
            screen = phone.Do("tap customExtensionsRecyclerView 0 deleteExtensionButton");
            Assert.DoesNotContain("\"JPG\"", screen);

            phone.Do("back");
            screen = phone.Do("tap scr_Settings_AddCustomFilter_Button");
            Assert.Equal(1, Count(screen, "featureText"));
            Assert.Contains("featureText TextView \"HEIF\"", screen);
        }

        [Fact]
        public void ExportLogSavesTheLogWhereThePickerSays()
        {
            using var phone = new TestPhone();
            phone.StartHome();
            phone.Do("tap home_options_rcv 6");
            var screen = phone.Do("tap scr_Settings_GenerateLog_Button");
            Assert.Contains("system: save as", screen);

            var target = Path.Combine(phone.Storage, "Download", "log.txt");
            // The picker's answer is the target path; the log written there mentions billing.
            screen = phone.Do("pick " + target);
            Assert.Contains("toast: Log file saved successfully.", screen);
            Assert.Contains("Billing", File.ReadAllText(target));
        }

        /// <summary>
        /// Counts matches that do not overlap: Split gives one piece more than matches, so "a x a"
        /// split on "a" gives 3 pieces and a count of 2.
        /// </summary>
        static int Count(string screen, string text) => screen.Split(text).Length - 1;
    }
}

/*
 * A fresh TestPhone starts in the tutorial, with Done disabled and no left arrow until the user
 * moves right. Skip leads home, and a later stop and start goes straight home, so the tutorial
 * shows only once. The image tile first asks for all-files access in a dialog, and only after the
 * allow command does the scan run, finding no duplicate sets.
 */
namespace DCAndroidPort.Tests
{
    public class LaunchTests
    {
        [Fact]
        public void FirstStartShowsTheTutorialOnceThenHome()
        {
            using var phone = new TestPhone();
            var screen = phone.Start();
            Assert.Contains("== TutorialActivity ==", screen);
            Assert.Contains("doneButton Button \"Done\" (disabled)", screen);
            Assert.DoesNotContain("arrowLeft", screen);

            screen = phone.Do("tap arrowRight");
            Assert.Contains("arrowLeft ImageView", screen);

            screen = phone.Do("tap skipButton");
            Assert.Contains("== HomeScreenActivity ==", screen);
            Assert.Contains("apptitletxtview TextView \"Duplicates Cleaner\"", screen);
            Assert.Contains("[7]", screen);

            Android.Phone.Stop();
            screen = phone.Start();
            Assert.Contains("== HomeScreenActivity ==", screen);
        }

        [Fact]
        public void ImageTileAsksForAllFilesAccessThenScans()
        {
            using var phone = new TestPhone();
            phone.StartHome();
            var screen = phone.Do("tap home_options_rcv 0");
            Assert.Contains("== ScannerPageActivity ==", screen);
            Assert.Contains("== dialog ==", screen);

            screen = phone.Do("dialog positive");
            Assert.Contains("system: all-files access", screen);

            screen = phone.Do("allow");
            Assert.Contains("Found 0 duplicate sets", screen);
        }
    }
}

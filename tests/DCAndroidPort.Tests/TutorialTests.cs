/*
 * Walks the tutorial's twelve slides, each with its own title, a description and an image, Done
 * disabled until the last and the left arrow from the second on, then finishes it and checks back
 * does not return to it.
 */
namespace DCAndroidPort.Tests
{
    public class TutorialTests
    {
        [Fact]
        public void TwelveSlidesThenDoneGoesHome()
        {
            using var phone = new TestPhone();
            var screen = phone.Start();
            var titles = new HashSet<string>();
            for (int i = 0; i < 12; i++)
            {
                var title = screen.Split('\n').Single(l => l.Contains("slideTitle TextView \""));
                Assert.True(titles.Add(title), title);
                Assert.Contains("slideDesc TextView \"", screen);
                Assert.Contains("slideImage ImageView @", screen);
                Assert.Equal(i < 11, screen.Contains("doneButton Button \"Done\" (disabled)"));
                Assert.Equal(i > 0, screen.Contains("arrowLeft ImageView"));
                // The last slide has no right arrow, so no tap follows it.
                if (i < 11) screen = phone.Do("tap arrowRight");
            }
            Assert.DoesNotContain("arrowRight", screen);

            // Stepping back from the last slide disables Done again.
            screen = phone.Do("tap arrowLeft");
            Assert.Contains("doneButton Button \"Done\" (disabled)", screen);
            phone.Do("tap arrowRight");

            screen = phone.Do("tap doneButton");
            Assert.Contains("== HomeScreenActivity ==", screen);
            Assert.DoesNotContain("TutorialActivity", phone.Do("back"));
        }
    }
}

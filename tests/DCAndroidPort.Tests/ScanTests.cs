/*
 * Drives the simulated phone through text commands and checks the scanner's results by parsing the
 * text screen dumps it returns. Act wraps each command with a check that the output holds no crash
 * or error line. Rows reads a results screen into set headers and marked file rows, and Sets,
 * Names and Row build the forms the tests compare on top of it. Started and Setting bring the
 * phone home with a chosen licence, Android version, storage and setting, and Scan taps a home
 * tile and goes home again, so each test can change files or settings between scans. Picture draws
 * real JPEGs for the similar-appearance rule to compare.
 */
using System.Text.RegularExpressions;
using Android.BillingClient.Api;
using SkiaSharp;

namespace DCAndroidPort.Tests
{
    internal static class PhoneActions
    {
        /// <summary>Runs a user command; the app must neither crash nor refuse it.</summary>
        public static string Act(this TestPhone phone, string command)
        {
            var screen = phone.Do(command);
            // Both markers are searched in the returned screen text, so a command whose output has
            // either line fails the test at once; steps that expect an error call Do directly
            // instead.
            Assert.DoesNotContain("crash:", screen);
            Assert.DoesNotContain("error:", screen);
            return screen;
        }
    }

    /// <summary>
    /// Each test builds its own TestPhone in a using block, so the app is stopped and its temporary
    /// folders removed when the test ends.
    /// </summary>
    public class ScanTests
    {
        /// <summary>The shown rows: ("Set", index) for a set header, ("-a.jpg" or "+a.jpg", index) for an unchecked or checked file.</summary>
        static IEnumerable<(string Row, int Index)> Rows(string screen)
        {
            // mark keeps the check state of the last imgCheckbox line and index the last item
            // number seen, so a fileTitle row takes both from the lines above it.
            var (mark, index) = ("", 0);
            // Lines are read until a "== " header that does not name ScannerPage, so a dialog or
            // other section printed after the results is never parsed as rows.
            foreach (var line in screen.Split('\n').TakeWhile(l => !l.StartsWith("== ") || l.Contains("ScannerPage")))
            {
                // text is the span between the first and last quote on the line, empty when there
                // is none; only fileTitle rows use it.
                var text = Regex.Match(line, "\"(.*)\"").Groups[1].Value;
                // An item number stands alone after indentation, as in "  [3]". Example: "[0]"
                // then a setCountHeader line gives ("Set", 0); "[1]", an imgCheckbox line holding
                // "_checked" and a fileTitle "a.jpg" give ("+a.jpg", 1).
                if (Regex.Match(line, @"^\s+\[(\d+)\]$") is { Success: true } item) index = int.Parse(item.Groups[1].Value);
                else if (line.Contains("setCountHeader")) yield return ("Set", index);
                else if (line.Contains("imgCheckbox")) mark = line.Contains("_checked") ? "+" : "-";
                else if (line.Contains("fileTitle")) yield return (mark + text, index);
            }
        }

        /// <summary>The shown sets in order, each as its rows: "-a.jpg +b.jpg" (- unchecked, + checked).</summary>
        internal static List<string> Sets(string screen) =>
            string.Join(" ", Rows(screen).Select(r => r.Row)).Split("Set", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

        /// <summary>The shown sets as sorted file names, whatever their order: "a.jpg,a.jpg b.jpg,b.jpg".</summary>
        internal static string Names(string screen) =>
            string.Join(" ", Sets(screen).Select(s => string.Join(",", s.Split(' ').Select(n => n[1..]).Order(StringComparer.Ordinal))).Order(StringComparer.Ordinal));

        /// <summary>The item number of the first row shown as "+a.jpg" (checked) or "-a.jpg" (unchecked).</summary>
        internal static int Row(string screen, string row) => Rows(screen).First(r => r.Row == row).Index;

        /// <summary>Scans from a home tile, returns the results screen and goes back home.</summary>
        internal static string Scan(TestPhone phone, int tile)
        {
            // The screen is kept from the tap itself, before back leaves it, so the caller gets
            // what the scan showed.
            var screen = phone.Act("tap home_options_rcv " + tile);
            phone.Act("back");
            return screen;
        }

        /// <summary>Picks a choice of a Settings option (2 location, 3 algorithm, 4 size exclusion) and goes back home.</summary>
        internal static void Setting(TestPhone phone, int option, int choice)
        {
            // Tile 6 opens Settings; option picks a row of the Settings list and choice a row of
            // the sheet it opens.
            phone.Act("tap home_options_rcv 6");
            phone.Act("tap scr_Settings_SettingsOptions_RecyclerView " + option);
            var screen = phone.Act("tap recyclerView " + choice);
            // Some choices answer with a dialog, which is accepted here; the assertion after back
            // makes a choice that strands the phone away from home fail in this helper and not in
            // the next scan.
            if (screen.Contains("== dialog ==")) phone.Act("dialog positive");
            Assert.Contains("== HomeScreenActivity ==", phone.Act("back"));
        }

        /// <summary>The phone at home, with all-files access granted from Android 11 on.</summary>
        internal static TestPhone Started(bool licensed = true, int android = 13, bool sdCard = false, bool usb = false)
        {
            // The purchase is added after the TestPhone constructor, which clears TestStore, and
            // before the app starts, so the app sees the licence from its first screen.
            var phone = new TestPhone(android, sdCard, usb);
            if (licensed) TestStore.AddPurchase("dc_prime_one_time_purchase", "inapp");
            // From Android 11 on, access is granted up front so scans reach results without a
            // permission prompt; on Android 10 and below it is set off.
            Android.Phone.AllFilesAccess = android > 10;
            phone.StartHome();
            return phone;
        }

        /// <summary>A drawn JPEG: a sunset with dots (kind 0) or stripes (kind 1); light whitens it a little.</summary>
        static byte[] Picture(int kind, int quality, byte light = 0)
        {
            using var bitmap = new SKBitmap(800, 600);
            using var canvas = new SKCanvas(bitmap);
            using var paint = new SKPaint { Shader = SKShader.CreateLinearGradient(new SKPoint(0, 0), new SKPoint(0, 600), new[] { SKColors.Navy, SKColors.Orange }, SKShaderTileMode.Clamp) };
            canvas.Clear(SKColors.DarkGreen);
            // Kind 0 gets a gradient 600 rows tall, the whole frame; kind 1 gets 600 - 300 = 300
            // rows, leaving the lower half dark green.
            canvas.DrawRect(0, 0, 800, 600 - kind * 300, paint);
            paint.Shader = null;
            // Seeding with kind gives every picture of one kind the same 300 marks, so only
            // quality and light set two of them apart.
            var random = new Random(kind);
            for (var i = 0; i < 300; i++)
            {
                paint.Color = new SKColor((byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256));
                // Kind 0 draws 8 by 8 dots; kind 1 draws bars 4 high and 5 to 39 wide, as Next's
                // upper bound is exclusive.
                canvas.DrawRect(random.Next(800), random.Next(600), kind == 0 ? 8 : random.Next(5, 40), kind == 0 ? 8 : 4, paint);
            }
            // A white wash over the whole frame with alpha light: 0 leaves the picture unchanged,
            // 12 lightens it slightly.
            paint.Color = new SKColor(255, 255, 255, light);
            canvas.DrawRect(0, 0, 800, 600, paint);
            // quality is the JPEG quality, so 90 and 70 encode the same drawing to different
            // bytes.
            return SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, quality).ToArray();
        }

        [Fact]
        public void ContentScanShowsTheIdenticalPairAsOneSet()
        {
            // This phone is built directly, so the first scan is answered by a dialog and then a
            // permission prompt before results show.
            using var phone = new TestPhone();
            phone.Put("DCIM/a.jpg", TestPhone.Bytes(9000, 1));
            // Same size and seed as DCIM/a.jpg, so the two are content duplicates; c.jpg uses seed
            // 2 and differs in every byte.
            var copy = phone.Put("Pictures/a.jpg", TestPhone.Bytes(9000, 1));
            phone.Put("Pictures/c.jpg", TestPhone.Bytes(9000, 2));
            phone.StartHome();
            phone.Act("tap home_options_rcv 0");
            phone.Act("dialog positive");
            var screen = phone.Act("allow");
            Assert.Contains("dupesCountTextView TextView \"Found 1 duplicate sets\"", screen);
            Assert.Contains("setCountHeader TextView \"Set 1\"", screen);
            // The first file of the set stays unchecked and the second is checked.
            Assert.Equal(new[] { "-a.jpg +a.jpg" }, Sets(screen));
            // Only the checked file counts: 9000 / 1024 = 8.789, shown as 8.79 KB.
            Assert.Contains("delete_file_size_textView TextView \"8.79 KB selected\"", screen);

            phone.Act("back");
            // With the copy gone, the rescan goes straight to results and finds no set, so no item
            // numbered [0] is listed.
            File.Delete(copy);
            screen = Scan(phone, 0);
            Assert.Contains("Found 0 duplicate sets", screen);
            Assert.DoesNotContain("[0]", screen);
        }

        [Fact]
        public void EachTileFindsOnlyItsOwnFiles()
        {
            using var phone = Started();
            // Each name is put in Download and Documents with the same bytes, so all twelve files
            // are content duplicates and only each tile's file-type filter keeps them apart.
            var names = new[] { "i.jpg", "s.mp3", "v.mp4", "d.pdf", "app.apk", "n.xyz" };
            foreach (var path in names.SelectMany(name => new[] { "Download/" + name, "Documents/" + name }))
                phone.Put(path, TestPhone.Bytes(9000, 1));
            // Tile 5 scans the custom extensions, set here straight in the app data; the test
            // requires "XYZ" to match n.xyz.
            DataLayer.CommonPageData.CustomExtensionsData = "XYZ";
            // Tile t must find only the pair of names[t]; for example, tile 1 gives "s.mp3,s.mp3".
            for (var tile = 0; tile < 6; tile++)
                Assert.Equal(names[tile] + "," + names[tile], Names(Scan(phone, tile)));
        }

        [Fact]
        public void EachAlgorithmGroupsByItsRule()
        {
            using var phone = Started();
            // sunset_copy is the same drawing at lower quality and sunset_light is lightly washed,
            // so their bytes differ from sunset.jpg while they look alike; stripes.jpg looks
            // different.
            phone.Put("Pics/sunset.jpg", Picture(0, 90));
            phone.Put("Pics/sunset_copy.jpg", Picture(0, 70));
            phone.Put("Pics/sunset_light.jpg", Picture(0, 90, 12));
            phone.Put("Pics/stripes.jpg", Picture(1, 90));
            phone.Put("Music/s.mp3", TestPhone.Bytes(9000, 1));
            phone.Put("Music/Old/s.mp3", TestPhone.Bytes(9000, 1));
            phone.Put("Music/t.mp3", TestPhone.Bytes(9000, 2));
            // Algorithm choice 4 groups the three sunsets and leaves stripes out, while the music
            // tile still pairs the two identical s.mp3 files.
            Setting(phone, 3, 4);
            Assert.Equal("sunset.jpg,sunset_copy.jpg,sunset_light.jpg", Names(Scan(phone, 0)));
            Assert.Equal("s.mp3,s.mp3", Names(Scan(phone, 1)));

            Directory.Delete(Path.Combine(phone.Storage, "Pics"), true);
            // IMG.jpg and img.JPG share only a name up to case, the two b.jpg files share name and
            // size but not bytes, and c.jpg and d.jpg share only a size.
            phone.Put("DCIM/IMG.jpg", TestPhone.Bytes(9000, 1));
            phone.Put("Pictures/img.JPG", TestPhone.Bytes(9500, 2));
            phone.Put("DCIM/b.jpg", TestPhone.Bytes(9100, 3));
            phone.Put("Pictures/b.jpg", TestPhone.Bytes(9100, 4));
            phone.Put("DCIM/c.jpg", TestPhone.Bytes(10000, 5));
            phone.Put("Pictures/d.jpg", TestPhone.Bytes(10000, 6));
            // By the expected groups, choice 1 matches names ignoring case, 2 needs name and size,
            // and 3 needs size only; no pair here has equal bytes, and the music files lie outside
            // tile 0.
            var expected = new[] { "IMG.jpg,img.JPG b.jpg,b.jpg", "b.jpg,b.jpg", "b.jpg,b.jpg c.jpg,d.jpg" };
            for (var algorithm = 1; algorithm <= 3; algorithm++)
            {
                Setting(phone, 3, algorithm);
                Assert.Equal(expected[algorithm - 1], Names(Scan(phone, 0)));
            }
        }

        [Fact]
        public void EachSizeExclusionKeepsOnlyTheFilesOutsideItsBand()
        {
            using var phone = Started();
            // Sizes are 9000 bytes and 2, 100 and 300 MiB, since 2L << 20 is 2 × 1,048,576 bytes.
            foreach (var (name, size) in new[] { ("k9.jpg", 9000L), ("m2.jpg", 2L << 20), ("m100.jpg", 100L << 20), ("m300.jpg", 300L << 20) })
            {
                foreach (var folder in new[] { "DCIM", "Pictures" })
                {
                    // Put writes an empty file and SetLength extends it, so both copies of a name
                    // read as equal zeros without building a byte array of that size.
                    using var file = File.Create(phone.Put(folder + "/" + name, Array.Empty<byte>()));
                    file.SetLength(size);
                }
            }
            // Band 0 keeps all four sizes; bands 1 to 4 each drop one: k9, m2, m100 and m300 in
            // turn.
            var expected = new[] { "k9 m100 m2 m300", "m100 m2 m300", "k9 m100 m300", "k9 m2 m300", "k9 m100 m2" };
            for (var band = 0; band < 5; band++)
            {
                Setting(phone, 4, band);
                // The regex cuts ".jpg,k9.jpg" out of "k9.jpg,k9.jpg", leaving one short name per
                // set, so each expected string lists the sizes still found.
                Assert.Equal(expected[band], Regex.Replace(Names(Scan(phone, 0)), @"\.jpg,\w+\.jpg", ""));
            }
        }

        [Fact]
        public void EachStorageChoiceScansItsFolders()
        {
            using var phone = Started(sdCard: true, usb: true);
            string sd = Android.Phone.SdCardDir, usb = Android.Phone.UsbDir;
            // Equal seeds mean equal size and bytes, so a set forms wherever one seed repeats:
            // a.jpg on internal storage also matches x.jpg on the SD card, and u and v live only
            // on the USB drive.
            foreach (var (path, seed) in new[] { ("DCIM/a.jpg", 1), ("Pictures/a.jpg", 1), ("DCIM/Sub/b.jpg", 2), ("DCIM/Sub2/b.jpg", 2),
                (sd + "/DCIM/s.jpg", 3), (sd + "/Pictures/s.jpg", 3), (sd + "/DCIM/x.jpg", 1), (sd + "/DCIM/Camera/t.jpg", 4), (sd + "/DCIM/t.jpg", 4),
                (usb + "/u.jpg", 5), (usb + "/Photos/u.jpg", 5), (usb + "/Photos/v.jpg", 6), (usb + "/Photos/Trip/v.jpg", 6) })
                phone.Put(path, TestPhone.Bytes(9000 + seed, seed));

            // Location choice 1 scans only the SD card, so only the s and t pairs show.
            Setting(phone, 2, 1);
            Assert.Equal("s.jpg,s.jpg t.jpg,t.jpg", Names(Scan(phone, 0)));
            // Choice 4 adds internal storage to the SD card but not the USB drive, so a.jpg and
            // x.jpg form one three-file set.
            Setting(phone, 2, 4);
            Assert.Equal("a.jpg,a.jpg,x.jpg b.jpg,b.jpg s.jpg,s.jpg t.jpg,t.jpg", Names(Scan(phone, 0)));
            // Choice 3 scans internal storage alone.
            Setting(phone, 2, 3);
            Assert.Equal("a.jpg,a.jpg b.jpg,b.jpg", Names(Scan(phone, 0)));
            // Choice 2 asks for a folder at scan time; backing out of the picker returns home, and
            // a pick with no picker open is refused, so Do reads that error.
            Setting(phone, 2, 2);
            Assert.Contains("system: choose a folder", phone.Act("tap home_options_rcv 0"));
            Assert.Contains("== HomeScreenActivity ==", phone.Act("back"));
            Assert.Contains("error: no picker is open", phone.Do("pick " + phone.Storage));
            // A picked folder is scanned with its subfolders and nothing outside it: in internal
            // DCIM only the Sub and Sub2 b.jpg files pair, as a.jpg's match lies in Pictures.
            foreach (var (folder, found) in new[] { (phone.Storage + "/DCIM", "b.jpg,b.jpg"), (sd + "/DCIM", "t.jpg,t.jpg"), (usb + "/Photos", "v.jpg,v.jpg") })
            {
                Assert.Contains("system: choose a folder", phone.Act("tap home_options_rcv 0"));
                Assert.Equal(found, Names(phone.Act("pick " + folder)));
                phone.Act("back");
            }
            // Choice 5 also opens the picker; picking the USB root finds the root pair u and the
            // nested pair v.
            Setting(phone, 2, 5);
            phone.Act("tap home_options_rcv 0");
            Assert.Equal("u.jpg,u.jpg v.jpg,v.jpg", Names(phone.Act("pick " + usb)));
            phone.Act("back");

            // The SD card is removed while SD scanning is chosen; after a restart the tile leaves
            // the phone home, and Act checks that no crash or error is shown.
            Setting(phone, 2, 1);
            Android.Phone.Stop();
            Android.Phone.SdCardDir = null;
            phone.Start();
            Assert.Contains("== HomeScreenActivity ==", phone.Act("tap home_options_rcv 0"));
        }

        [Fact]
        public void OnAndroid10TheSdCardIsRegisteredOnceThroughThePicker()
        {
            // On Android 10 Started sets all-files access off, so the first SD scan must ask for
            // it.
            using var phone = Started(android: 10, sdCard: true);
            var sd = Android.Phone.SdCardDir;
            // Both files go under the SD card root through Put's root argument.
            phone.Put("DCIM/s.jpg", TestPhone.Bytes(9000, 1), sd);
            var copy = phone.Put("Pictures/s.jpg", TestPhone.Bytes(9000, 1), sd);
            Setting(phone, 2, 1);
            const string asks = "system: allow dcandroidport.app to access files on the phone?";
            Assert.Contains(asks, phone.Act("tap home_options_rcv 0"));
            // A first deny asks again; a second returns home with no system prompt left.
            Assert.Contains(asks, phone.Act("deny"));
            var screen = phone.Act("deny");
            Assert.Contains("== HomeScreenActivity ==", screen);
            Assert.DoesNotContain("system:", screen);
            Assert.Contains(asks, phone.Act("tap home_options_rcv 0"));
            Assert.Contains("system: choose a folder", phone.Act("allow"));
            // Picking a folder below the card's root brings a dialog asking for the card itself;
            // accepting it reopens the picker.
            Assert.Contains("title: Select the SD card", phone.Act("pick " + sd + "/DCIM"));
            Assert.Contains("system: choose a folder", phone.Act("dialog positive"));
            Assert.Equal(new[] { "-s.jpg +s.jpg" }, Sets(phone.Act("pick " + sd)));
            phone.Act("back");

            // Once the card root is picked the grant is kept, so this scan goes straight to
            // results.
            screen = phone.Act("tap home_options_rcv 0");
            Assert.Equal(new[] { "-s.jpg +s.jpg" }, Sets(screen));
            phone.Act("tap DeleteButton");
            Assert.Contains("toast: The selected files were deleted.", phone.Act("dialog positive"));
            // The checked row was the Pictures copy, and only it is deleted.
            Assert.False(File.Exists(copy));
        }

        [Fact]
        public void ReviewTogglesChecksAndOpensFiles()
        {
            // Without a licence, results still show and rows can be checked by hand.
            using var phone = Started(licensed: false);
            phone.Put("DCIM/a.jpg", TestPhone.Bytes(9000, 1));
            phone.Put("Pictures/a.jpg", TestPhone.Bytes(9000, 1));
            phone.Act("tap home_options_rcv 0");
            // Item 0 is the set header, so items 1 and 2 are the two files; unchecking item 2
            // leaves nothing selected.
            var screen = phone.Act("tap dupesRecyclerView 2 imgCheckbox");
            Assert.Equal(new[] { "-a.jpg -a.jpg" }, Sets(screen));
            Assert.Contains("\"0 B selected\"", screen);
            screen = phone.Act("tap dupesRecyclerView 1 imgCheckbox");
            Assert.Equal(new[] { "+a.jpg -a.jpg" }, Sets(screen));
            Assert.Contains("\"8.79 KB selected\"", screen);
            // The first filePath line on the screen is read; the test expects it to be item 1's,
            // whose file-type icon sends a view request for that path.
            var path = Regex.Match(screen, "filePath TextView \"(.*)\"").Groups[1].Value;
            Assert.Contains("system: VIEW file://" + path + " image/jpeg", phone.Act("tap dupesRecyclerView 1 imgFileType"));
        }

        [Fact]
        public void SelectAndSortNeedALicenceThenChangeChecksAndOrder()
        {
            using var phone = Started(licensed: false);
            // Sizes are 6000 + seed × 3000: a.jpg and aaaaaaaa.jpg are 9000 bytes, bbb.jpg and
            // bb.jpg 12000, giving two sets.
            foreach (var (path, seed) in new[] { ("Pictures/bbb.jpg", 2), ("DCIM/a.jpg", 1), ("X/bb.jpg", 2), ("Pictures/Holiday/aaaaaaaa.jpg", 1) })
            {
                phone.Put(path, TestPhone.Bytes(6000 + seed * 3000, seed));
                // The pause spaces the creation times so date sorts have a fixed order: bbb, a,
                // bb, aaaaaaaa.
                Thread.Sleep(20);
            }
            var before = Sets(phone.Act("tap home_options_rcv 0"));
            // Without a licence each Apply brings an upgrade dialog; accepting it closes the
            // dialog, the sets stay as before and no licence is bought.
            foreach (var (button, choice) in new[] { ("select_filter_button", "recyclerView 1"), ("sort_filter_button", "sizeAscending") })
            {
                phone.Act("tap " + button);
                phone.Act("tap " + choice);
                var screen = phone.Act("tap btnApply");
                Assert.Contains("title: Upgrade required", screen);
                Assert.Contains("message: Sorting and selecting results are part of Duplicates Cleaner Prime.", screen);
                screen = phone.Act("dialog positive");
                Assert.DoesNotContain("== dialog ==", screen);
                Assert.Equal(before, Sets(screen));
            }
            Assert.False(DataLayer.CommonPageData.IsAnyLicensePurchased);

            // The app restarts without a new TestPhone, so TestStore keeps the purchase added in
            // between.
            Android.Phone.Stop();
            TestStore.AddPurchase("dc_prime_one_time_purchase", "inapp");
            phone.Start();
            phone.Act("tap home_options_rcv 0");
            // In each expected string the first row of a set is unchecked and the rest checked,
            // while the row order follows the chosen key.
            foreach (var (choice, order) in new[] {
                ("sizeAscending", "?a.jpg ?aaaaaaaa.jpg | ?bb.jpg ?bbb.jpg"), ("sizeDescending", "?bb.jpg ?bbb.jpg | ?a.jpg ?aaaaaaaa.jpg"),
                ("nameLengthAscending", "-a.jpg +aaaaaaaa.jpg | -bb.jpg +bbb.jpg"), ("nameLengthDescending", "-aaaaaaaa.jpg +a.jpg | -bbb.jpg +bb.jpg"),
                ("nameAlphabeticalAscending", "-a.jpg +aaaaaaaa.jpg | -bb.jpg +bbb.jpg"), ("nameAlphabeticalDescending", "-bbb.jpg +bb.jpg | -aaaaaaaa.jpg +a.jpg"),
                ("pathAscending", "-bb.jpg +bbb.jpg | -a.jpg +aaaaaaaa.jpg"), ("pathDescending", "-aaaaaaaa.jpg +a.jpg | -bbb.jpg +bb.jpg"),
                ("dateCreatedAscending", "-bbb.jpg +bb.jpg | -a.jpg +aaaaaaaa.jpg"), ("dateCreatedDescending", "-aaaaaaaa.jpg +a.jpg | -bb.jpg +bbb.jpg") })
            {
                phone.Act("tap sort_filter_button");
                phone.Act("tap " + choice);
                var sets = Sets(phone.Act("tap btnApply"));
                // Sorting by the grouping key orders only the sets: their rows keep the scan's order.
                if (choice.StartsWith("size")) sets = sets.Select(set => string.Join(" ", set.Split(' ').Select(row => "?" + row[1..]).Order(StringComparer.Ordinal))).ToList();
                Assert.Equal(order, string.Join(" | ", sets));
            }
            // Choice 0 checks every row: (2 × 9000 + 2 × 12000) / 1024 = 41.02 KB; choice 1 clears
            // all; choice 2 leaves the first row of each set, in the last sort's order, unchecked:
            // 21000 / 1024 = 20.51 KB.
            foreach (var (choice, rows, size) in new[] { (0, "+aaaaaaaa.jpg +a.jpg | +bb.jpg +bbb.jpg", "41.02 KB"), (1, "-aaaaaaaa.jpg -a.jpg | -bb.jpg -bbb.jpg", "0 B"), (2, "-aaaaaaaa.jpg +a.jpg | -bb.jpg +bbb.jpg", "20.51 KB") })
            {
                phone.Act("tap select_filter_button");
                phone.Act("tap recyclerView " + choice);
                var screen = phone.Act("tap btnApply");
                Assert.Equal(rows, string.Join(" | ", Sets(screen)));
                Assert.Contains("\"" + size + " selected\"", screen);
            }
        }
    }
}

/*
 * Scans six pictures in three pairs of equal content and follows deletion as the user sees it. The
 * big pair, grown to 1 GiB each, trips the free version's limit, so nothing is deleted. Unchecking
 * that group leaves one copy each of a.jpg and b.jpg selected: Cancel keeps them, and Delete
 * removes them along with their stored records. After the settings row 1 tap, Delete removes one
 * of a new pair with no confirmation dialog, and the rating prompt follows.
 */
using static DCAndroidPort.Tests.ScanTests;

namespace DCAndroidPort.Tests
{
    public class DeleteTests
    {
        [Fact]
        public void DeleteRemovesTheCheckedFilesOnlyWhenAllowed()
        {
            using var phone = Started(licensed: false);
            // i / 2 gives both files of a pair the same arguments, (9000, 0), (9001, 1) and (9002,
            // 2), so each pair forms one duplicate set.
            var files = new[] { "DCIM/a.jpg", "Pictures/a.jpg", "DCIM/b.jpg", "Pictures/b.jpg", "DCIM/big.jpg", "Pictures/big.jpg" }
                .Select((path, i) => phone.Put(path, TestPhone.Bytes(9000 + i / 2, i / 2))).ToArray();
            foreach (var big in files[4..])
            {
                using var file = File.OpenWrite(big);
                // Each big file becomes 1L << 30 bytes, so together they pass the free version's
                // limit.
                file.SetLength(1L << 30);
            }
            phone.Act("tap home_options_rcv 0");
            phone.Act("tap DeleteButton");
            var screen = phone.Act("dialog positive");
            Assert.Contains("message: The free version deletes less than 1 GB at a time. Upgrade to Prime to delete more.", screen);
            Assert.DoesNotContain("== dialog ==", phone.Act("dialog positive"));
            Assert.All(files, path => Assert.True(File.Exists(path)));

            screen = phone.Act("tap dupesRecyclerView " + Row(screen, "+big.jpg"));
            // 17.58 KB is (9000 + 9001) / 1024 = 17.579, one copy each of the a and b pairs.
            Assert.Contains("\"17.58 KB selected\"", screen);
            Assert.Contains("title: Delete files", phone.Act("tap DeleteButton"));
            phone.Act("dialog negative");
            Assert.All(files, path => Assert.True(File.Exists(path)));

            phone.Act("tap DeleteButton");
            screen = phone.Act("dialog positive");
            Assert.Contains("toast: The selected files were deleted.", screen);
            Assert.Contains("\"0 B selected\"", screen);
            Assert.DoesNotContain("== dialog ==", screen);
            Assert.Equal("a.jpg b.jpg big.jpg,big.jpg", Names(screen));
            var deleted = files.Where(path => !File.Exists(path)).Select(Path.GetFileName);
            Assert.Equal(new[] { "a.jpg", "b.jpg" }, deleted.Order());
            var stored = Utilities.ServicesContainer.FileStorageContextService.GetFileContentModels().Result.Select(item => item.Path);
            // Distinct is needed because a path can be stored more than once; the stored paths
            // must be exactly the files left on disk.
            Assert.Equal(files.Where(File.Exists).Order(), stored.Distinct().Order());
            // Nothing is selected now, so Delete shows neither a dialog nor a toast.
            screen = phone.Act("tap DeleteButton");
            Assert.DoesNotContain("== dialog ==", screen);
            Assert.DoesNotContain("toast:", screen);

            phone.Act("back");
            phone.Act("tap home_options_rcv 6");
            phone.Act("tap scr_Settings_SettingsOptions_RecyclerView 1");
            phone.Act("back");
            var copies = new[] { phone.Put("Movies/c.jpg", TestPhone.Bytes(9100, 7)), phone.Put("Music/c.jpg", TestPhone.Bytes(9100, 7)) };
            screen = phone.Act("tap home_options_rcv 0");
            screen = phone.Act("tap dupesRecyclerView " + Row(screen, "+big.jpg"));
            screen = phone.Act("tap DeleteButton");
            Assert.Contains("toast: The selected files were deleted.", screen);
            Assert.Single(copies, File.Exists);
            Assert.Contains("title: Enjoying Duplicates Cleaner?", screen);
            Assert.Contains("positive: Rate now", phone.Act("dialog positive"));
            Assert.Contains("system: VIEW market://details?id=dcandroidport.app", phone.Act("dialog positive"));
        }
    }
}

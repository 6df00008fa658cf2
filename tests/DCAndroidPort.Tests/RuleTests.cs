/*
 * Exercises the app's storage, grouping, hashing and settings classes directly, without screens.
 * Each instance points Phone.DataDir at a new temp folder. Dispose restores the data folder,
 * application context, Phone.App and SelectedScanType, which tests may change, and then deletes
 * the folder. Items() is the shared fixture: its hashes, sizes, names and dates are chosen so each
 * grouping algorithm yields different groups, and Show and Members turn groups into strings to
 * compare.
 */
using Android;
using DCAndroid.Data.Models;
using DCAndroidPort.Contracts;
using DCAndroidPort.DataLayer;
using DCAndroidPort.ScanUtilities;
using DCAndroidPort.Utilities;
using SkiaSharp;
using static DCAndroidPort.DataLayer.CommonPageData;

namespace DCAndroidPort.Tests
{
    /// <summary>The rules the scanning jobs rest on, through the app's own classes.</summary>
    public class RuleTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so these capture the global values
        /// from before the DataDir change, for Dispose to restore.
        /// </summary>
        readonly string root = Directory.CreateTempSubdirectory("dcrules").FullName;
        readonly string dataDir = Phone.DataDir;
        readonly Android.Content.Context context = Android.App.Application.Context;
        readonly System.Reflection.Assembly app = Phone.App;
        readonly ScanType scanType = SelectedScanType;

        public RuleTests()
        {
            Phone.DataDir = Path.Combine(root, "data");
        }

        public void Dispose()
        {
            Phone.DataDir = dataDir;
            Android.App.Application.Context = context;
            Phone.App = app;
            SelectedScanType = scanType;
            // Pooled SQLite connections can keep models.db3 open, which would make deleting the
            // folder fail.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Path is /storage/&lt;tag&gt;/&lt;name&gt;, and NSHash is the lowered name plus the size,
        /// so IMG.JPG at 100 bytes gives img.jpg100. The date is midnight UTC on the given January
        /// day.
        /// </summary>
        static DuplicateItemModel Item(string tag, string name, long size, long hash, long simHash, int day) => new DuplicateItemModel
        {
            Name = name,
            Path = "/storage/" + tag + "/" + name,
            Size = size,
            Hash = hash,
            NSHash = name.ToLowerInvariant() + size,
            SimHash = simHash,
            CreatedDateStamp = new DateTimeOffset(2024, 1, day, 0, 0, 0, TimeSpan.Zero),
        };

        /// <summary>A and B are one picture under two names, C and D another; E stands alone; B is stored twice.</summary>
        static List<DuplicateItemModel> Items() => new List<DuplicateItemModel>
        {
            Item("A", "IMG.JPG", 100, 1, 5, 1),
            Item("B", "img.jpg", 100, 1, 6, 3),
            Item("C", "photo.jpg", 100, 2, 5, 2),
            Item("B", "img.jpg", 100, 1, 6, 6),
            Item("DD", "photo.jpg", 250, 2, 6, 4),
            Item("E", "a.bin", 999, 3, 7, 5),
        };

        /// <summary>
        /// Keeps group and member order. Split('/')[2] takes the tag, since /storage/B/img.jpg
        /// splits into "", storage, B, img.jpg.
        /// </summary>
        static string Show<T>(IEnumerable<IGrouping<T, DuplicateItemModel>> groups) =>
            string.Join(" | ", groups.Select(g => g.Key + ": " + string.Join(",", g.Select(x => x.Path.Split('/')[2]))));

        [Fact]
        public async Task StoredDuplicateRecordsAreAddedReadRemovedByPathAndCleaned()
        {
            var store = ServicesContainer.FileStorageContextService;
            // Migrating twice must work; the database lands at files/models.db3 under the data
            // folder.
            await store.MigrateDatabaseAsync();
            await store.MigrateDatabaseAsync();
            Assert.True(File.Exists(Path.Combine(Phone.DataDir, "files", "models.db3")));

            // All six rows are stored, including both B rows with the same path.
            Assert.True(store.AddFiles(Items()));
            var stored = await store.GetFileContentModels();
            Assert.Equal(6, stored.Count);
            // The first B read back is the one added first, dated the 3rd.
            var b = stored.First(x => x.Path == "/storage/B/img.jpg");
            Assert.Equal(("img.jpg", 100L, 1L, "img.jpg100", 6L), (b.Name, b.Size, b.Hash, b.NSHash, b.SimHash));
            Assert.Equal(new DateTimeOffset(2024, 1, 3, 0, 0, 0, TimeSpan.Zero), b.CreatedDateStamp);

            // Removing by path drops both B rows; a path with no rows still returns true.
            Assert.True(store.RemoveFileContents("/storage/B/img.jpg"));
            Assert.True(store.RemoveFileContents("/storage/nothing"));
            stored = await store.GetFileContentModels();
            Assert.Equal(new[] { "A", "C", "DD", "E" }, stored.Select(x => x.Path.Split('/')[2]).OrderBy(x => x));

            // Bulk removal of two of the four rows leaves two; CleanFileContents then empties the
            // table.
            Assert.True(store.RemoveFileContentsBulk(stored.Take(2)));
            Assert.Equal(2, (await store.GetFileContentModels()).Count);

            Assert.True(store.CleanFileContents());
            Assert.Empty(await store.GetFileContentModels());
        }

        [Fact]
        public void EachAlgorithmGroupsByItsKeyWithoutRepeatsOrSingleFiles()
        {
            SelectedScanType = ScanType.ImageScan;
            // Grouping by Hash puts A, B and the second B into group 1, with B shown once; group 3
            // has only E and is dropped.
            Assert.Equal("1: A,B | 2: C,DD", Show(FileUtility.GetDuplicatesGroupingService<long>(ScanAlgorithmType.SameContentAlgo).GetGroups(Items())));
            // By size, only 100 has several files; DD at 250 and E at 999 stand alone.
            Assert.Equal("100: A,B,C", Show(FileUtility.GetDuplicatesGroupingService<long>(ScanAlgorithmType.SameSizeAlgo).GetGroups(Items())));
            // Same appearance groups by SimHash in the image scan: 5 gives A,C and 6 gives B,DD.
            Assert.Equal("5: A,C | 6: B,DD", Show(FileUtility.GetDuplicatesGroupingService<long>(ScanAlgorithmType.SameAppearanceAlgo).GetGroups(Items())));
            // Names compare without case, so IMG.JPG and img.jpg share the key img.jpg.
            Assert.Equal("img.jpg: A,B | photo.jpg: C,DD", Show(FileUtility.GetDuplicatesGroupingService<string>(ScanAlgorithmType.SameNameAlgo).GetGroups(Items())));
            // By NSHash only img.jpg100 repeats; photo.jpg100 and photo.jpg250 differ in size.
            Assert.Equal("img.jpg100: A,B", Show(FileUtility.GetDuplicatesGroupingService<string>(ScanAlgorithmType.SameNameAndSizeAlgo).GetGroups(Items())));

            // Only the image scan compares pictures; the others fall back to content.
            SelectedScanType = ScanType.AudioScan;
            Assert.Equal("1: A,B | 2: C,DD", Show(FileUtility.GetDuplicatesGroupingService<long>(ScanAlgorithmType.SameAppearanceAlgo).GetGroups(Items())));
            // A single file makes no group.
            Assert.Empty(FileUtility.GetDuplicatesGroupingService<long>(ScanAlgorithmType.SameContentAlgo).GetGroups(Items().Take(1)));
        }

        [Fact]
        public void SortedGroupsKeepTheOrderForEveryAlgorithm()
        {
            SelectedScanType = ScanType.ImageScan;
            // These algorithms have long keys; the name algorithms have string keys and are
            // checked after.
            foreach (var algorithm in new[] { ScanAlgorithmType.SameContentAlgo, ScanAlgorithmType.SameSizeAlgo, ScanAlgorithmType.SameAppearanceAlgo })
            {
                CheckOrder(FileUtility.GetDuplicatesGroupingService<long>(algorithm));
            }
            CheckOrder(FileUtility.GetDuplicatesGroupingService<string>(ScanAlgorithmType.SameNameAlgo));
            CheckOrder(FileUtility.GetDuplicatesGroupingService<string>(ScanAlgorithmType.SameNameAndSizeAlgo));

            // Sorting comes first, so the newest of a stored repeat is the one kept.
            var newest = FileUtility.GetDuplicatesGroupingService<long>(ScanAlgorithmType.SameContentAlgo).GetSortedGroupsByCreatedDateNewFirst(Items());
            Assert.Equal("1: B,A | 2: DD,C", Show(newest));
            Assert.Equal(6, newest.First().First().CreatedDateStamp.Day);
        }

        static void CheckOrder<T>(IDuplicatesGroupingService<T> service)
        {
            // Pairs each sort with the key it must order by and its direction, 1 ascending and -1
            // descending; the path sorts are checked by path length.
            var sorts = new (Func<IEnumerable<DuplicateItemModel>, IEnumerable<IGrouping<T, DuplicateItemModel>>> Sort, Func<DuplicateItemModel, object> Key, int Direction)[]
            {
                (service.GetSortedGroupsByName, x => x.Name, 1),
                (service.GetSortedGroupsByNameDescending, x => x.Name, -1),
                (service.GetSortedGroupsByNameLength, x => x.Name.Length, 1),
                (service.GetSortedGroupsByNameLengthDescending, x => x.Name.Length, -1),
                (service.GetSortedGroupsBySize, x => x.Size, 1),
                (service.GetSortedGroupsBySizeDescending, x => x.Size, -1),
                (service.GetSortedGroupsByPath, x => x.Path.Length, 1),
                (service.GetSortedGroupsByPathDescending, x => x.Path.Length, -1),
                (service.GetSortedGroupsByCreatedDateOldFirst, x => x.CreatedDateStamp, 1),
                (service.GetSortedGroupsByCreatedDateNewFirst, x => x.CreatedDateStamp, -1),
            };
            // Sorting may reorder groups and members but must not change them, so every sort is
            // compared with the unsorted grouping.
            var expected = Members(service.GetGroups(Items()));
            foreach (var (sort, key, direction) in sorts)
            {
                var groups = sort(Items()).ToList();
                Assert.Equal(expected, Members(groups));
                // Each adjacent pair must satisfy direction * Compare <= 0, so ties pass; sizes
                // 250 then 100 in descending order give -1 * 1 = -1.
                bool sorted(IEnumerable<DuplicateItemModel> seq) => seq.Zip(seq.Skip(1)).All(p => direction * Comparer<object>.Default.Compare(key(p.First), key(p.Second)) <= 0);
                // Checks the order of groups by their first members and the order inside each
                // group; on failure the message shows the groups.
                Assert.True(sorted(groups.Select(g => g.First())) && groups.All(sorted), Show(groups));
            }
        }

        /// <summary>Each group's key and members, whatever their order.</summary>
        static string Members<T>(IEnumerable<IGrouping<T, DuplicateItemModel>> groups) =>
            string.Join(" | ", groups.Select(g => g.Key + ": " + string.Join(",", g.Select(x => x.Path).Order())).Order());

        [Fact]
        public async Task ContentFingerprintFollowsTheBytes()
        {
            // b holds the same bytes under another name. c differs only in the tenth byte from the
            // end, with all its bits flipped, so the fingerprint must cover the file's tail.
            var bytes = TestPhone.Bytes(20000, 1);
            var a = Put("a.bin", bytes);
            var b = Put("copy of a.bin", bytes);
            bytes[^10] ^= 0xFF;
            var changedTail = Put("c.bin", bytes);

            var hash = await FileCheck.GetXhash(new Java.IO.File(a));
            // A real file gives a non-zero value, while a missing file and a directory give 0.
            Assert.NotEqual(0, hash);
            Assert.Equal(hash, await FileCheck.GetXhash(new Java.IO.File(b)));
            Assert.NotEqual(hash, await FileCheck.GetXhash(new Java.IO.File(changedTail)));
            Assert.Equal(0, await FileCheck.GetXhash(new Java.IO.File(Path.Combine(root, "missing.bin"))));
            Assert.Equal(0, await FileCheck.GetXhash(new Java.IO.File(root)));
        }

        [Fact]
        public async Task ReencodedPictureStaysWithinThePHashLimitAndAnotherDoesNot()
        {
            // The same drawing saved as lossless PNG and as JPEG at quality 70 must stay within 12
            // differing pHash bits, while a different drawing must exceed 12.
            using var picture = Picture(false);
            var png = Put("a.png", picture.Encode(SKEncodedImageFormat.Png, 100).ToArray());
            var jpeg = Put("a.jpg", picture.Encode(SKEncodedImageFormat.Jpeg, 70).ToArray());
            using var otherPicture = Picture(true);
            var other = Put("b.png", otherPicture.Encode(SKEncodedImageFormat.Png, 100).ToArray());

            var math = ServicesContainer.ImageMath;
            var original = await PHash(png);
            Assert.InRange(math.GetHammingDistance(original, await PHash(jpeg)), 0, 12);
            Assert.True(math.GetHammingDistance(original, await PHash(other)) > 12);
        }

        /// <summary>
        /// Draws a 240 x 180 image. Without other it has six circles of radius 25 over three rows
        /// on white; with other it has six 40 x 90 rectangles on navy, alternating top and bottom
        /// halves. For i = 2 the circle colour is (80, 140, 100).
        /// </summary>
        static SKImage Picture(bool other)
        {
            using var surface = SKSurface.Create(new SKImageInfo(240, 180));
            var canvas = surface.Canvas;
            canvas.Clear(other ? SKColors.Navy : SKColors.White);
            using var paint = new SKPaint { IsAntialias = true };
            for (int i = 0; i < 6; i++)
            {
                paint.Color = new SKColor((byte)(40 * i), (byte)(200 - 30 * i), (byte)(other ? 250 : 60 + 20 * i));
                if (other)
                    canvas.DrawRect(i * 40, (i % 2) * 90, 40, 90, paint);
                else
                    canvas.DrawCircle(30 + i * 35, 40 + (i % 3) * 50, 25, paint);
            }
            return surface.Snapshot();
        }

        /// <summary>
        /// Loads the file into a bitmap, converts it to grayscale and takes its pHash, disposing
        /// both bitmaps.
        /// </summary>
        static async Task<ulong> PHash(string path)
        {
            using var bitmap = await ServicesContainer.ImageIOService.LoadBitmapFromBufferAsync(new Java.IO.File(path));
            using var gray = ServicesContainer.ImageOperations.ConvertToGrayScale(bitmap, 100);
            return ServicesContainer.ImageMath.GetPHash(gray);
        }

        [Fact]
        public void StoredSettingsReadBackAsWritten()
        {
            // Gives the settings a new application context and the app's assembly as Phone.App;
            // Dispose puts the previous ones back.
            Android.App.Application.Context = new Android.App.Application();
            Phone.App = typeof(Activities.HomeScreenActivity).Assembly;

            // A fresh data folder reads back the defaults.
            Assert.Equal(StorageSelection.InternalStorage, StorageSelected);
            Assert.Equal(ScanAlgorithmType.SameContentAlgo, DuplicateScanAlgorithmType);
            Assert.Equal(FileSizeExclusionType.None, ExcludedFileSizeType);
            Assert.Equal(DuplicatesAutoSelection.Enabled, DuplicatesAutoSelectionPreference);
            Assert.Equal(FilesDeletionPrompt.Enabled, FilesDeletionPromptPreference);

            foreach (var value in Enum.GetValues<StorageSelection>())
            {
                StorageSelected = value;
                Assert.Equal(value, StorageSelected);
            }
            foreach (var value in Enum.GetValues<ScanAlgorithmType>())
            {
                DuplicateScanAlgorithmType = value;
                Assert.Equal(value, DuplicateScanAlgorithmType);
            }
            foreach (var value in Enum.GetValues<FileSizeExclusionType>())
            {
                ExcludedFileSizeType = value;
                Assert.Equal(value, ExcludedFileSizeType);
            }
            // These two settings are written from the last declared value to the first, and each
            // must read back at once.
            foreach (var value in Enum.GetValues<DuplicatesAutoSelection>().Reverse())
            {
                DuplicatesAutoSelectionPreference = value;
                Assert.Equal(value, DuplicatesAutoSelectionPreference);
            }
            foreach (var value in Enum.GetValues<FilesDeletionPrompt>().Reverse())
            {
                FilesDeletionPromptPreference = value;
                Assert.Equal(value, FilesDeletionPromptPreference);
            }
            // Expects at least five preference files after the five settings are written.
            Assert.True(Directory.EnumerateFiles(Path.Combine(Phone.DataDir, "shared_prefs")).Count() >= 5);
        }

        /// <summary>
        /// Writes the bytes to a file in the temp folder and returns its path.
        /// </summary>
        string Put(string name, byte[] bytes)
        {
            var path = Path.Combine(root, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }
    }
}

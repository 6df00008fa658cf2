/*
 * Scans file paths for duplicate files and near-duplicate images, as a base class that activities
 * derive from through the protected constructor. Each scan entry point walks the paths in
 * fixed-size batches and filters each file by the size rule selected in CommonPageData. It then
 * hands the file to a matcher that remembers the first path seen for each key (size, lower-cased
 * name, or name plus size). When a key repeats, the matcher records both files in
 * TempDuplicateModels, which is passed to the storage service after each batch. The image scan
 * instead collects features for every image and groups them only after all are loaded. The
 * Aggregate methods turn grouped results into display rows, and DisposeFileReferences clears the
 * keyed stores so keys from one scan do not match files of the next.
 */
using AndroidX.AppCompat.App;
using DCAndroid.Data.Models;
using DCAndroidPort.Contracts.ImageCore;
using DCAndroidPort.DataLayer;
using DCAndroidPort.Models;
using DCAndroidPort.Utilities;
using System.IO.Hashing;

namespace DCAndroidPort.ScanUtilities
{
    /// <summary>
    /// Every scan method reads and writes the same instance collections, so scans run on one
    /// instance share, and then clear, the same state.
    /// </summary>
    public class FilesScanner : AppCompatActivity
    {
        /// <summary>
        /// Maps a size in bytes to the path of the first file of that size seen by the content
        /// scan; each later file of that size is compared with that stored path.
        /// </summary>
        private readonly Dictionary<long, string> FilesData;
        /// <summary>
        /// Maps a size in bytes to the first path of that size seen by the same-size scan; the
        /// values are paths, not hashes, and AggregateResults clears it.
        /// </summary>
        private readonly Dictionary<long, string> FileHashStore;
        /// <summary>
        /// Keyed by lower-cased file name, or by lower-cased name followed by the size, depending
        /// on which name-based algorithm runs; each value is the first path seen with that key.
        /// </summary>
        private readonly Dictionary<string, string> FileNonHashStore;
        /// <summary>
        /// Feature records of every decoded image in the similar-image scan; grouping needs all of
        /// them at once, and ProcessGroupedSimilarImageFiles empties the list afterwards.
        /// </summary>
        private List<ImageData> imagesDataList;

        /// <summary>
        /// Display rows built by the Aggregate methods; nothing in this class clears it, so a
        /// second aggregation appends to the earlier rows.
        /// </summary>
        protected List<DuplicateItemModel> DupeFilesList { get; set; }
        protected long DupeFilesTotalSize { get; set; }
        /// <summary>
        /// Each failure adds two entries, the message and a separator line; LogResultsToFile writes
        /// them out and then clears the list.
        /// </summary>
        protected List<string> ErrorData { get; set; }

        /// <summary>
        /// Match buffer for the current batch; the batch loops replace it before each batch and
        /// hand it to the storage service, so one batch's list is not carried into the next.
        /// </summary>
        private List<DuplicateItemModel> TempDuplicateModels = [];

        protected FilesScanner()
        {
            imagesDataList = [];
            FilesData = [];
            FileHashStore = [];
            FileNonHashStore = [];
            DupeFilesList = [];
            ErrorData = [];
        }

        /// <summary>
        /// Applies the size rule from CommonPageData. None keeps files of at least 8192 bytes. Tiny
        /// keeps only files over 1 MiB. Small drops 1 MiB through 50 MiB, both ends included, and
        /// Medium drops 50 MiB through 250 MiB the same way. Large keeps files under 250 MiB, and
        /// any other value keeps nothing. Only None has the 8192-byte floor, so a 100-byte file
        /// passes Small. A 10485760-byte file under Small is neither below 1048576 nor above
        /// 52428800, so it is rejected.
        /// </summary>
        private bool FileCanBeProcessed(Java.IO.File file)
        {
            long file_size = file.Length();
            return CommonPageData.ExcludedFileSizeType switch
            {
                CommonPageData.FileSizeExclusionType.None => file_size >= 8192,
                CommonPageData.FileSizeExclusionType.Tiny => file_size > 1048576,//1mb
                CommonPageData.FileSizeExclusionType.Small => file_size < 1048576 || file_size > 52428800,//50mb
                CommonPageData.FileSizeExclusionType.Medium => file_size < 52428800 || file_size > 262144000,//250mb
                CommonPageData.FileSizeExclusionType.Large => file_size < 262144000,
                _ => false,
            };
        }

        /// <summary>
        /// Content scan: files of equal size are paired and hashed through
        /// ProcessFileSizeAndContent. The set is copied to an array so each batch can be taken by
        /// position. Progress is the integer percent of paths attempted, so 250 files report 40,
        /// 80, then 100. An empty set returns at once, without the final reset of the keyed stores.
        /// </summary>
        protected async Task ProcessFiles(HashSet<string> filePaths, IProgress<int> progress)
        {
            string[] filePathsArray = filePaths.ToArray();
            int total_files_count = filePathsArray.Length;

            if (total_files_count > 0)
            {
                int counter = 0;
                int batchSize = 100;
                int startIndex = 0;

                while (startIndex < total_files_count)
                {
                    // A fresh list each batch, so the storage service receives only this batch's
                    // matches.
                    TempDuplicateModels = [];
                    IEnumerable<string> batch = filePathsArray.Skip(startIndex).Take(batchSize);
                    foreach (string filePath in batch)
                    {
                        try
                        {
                            Java.IO.File file = new(filePath);
                            if (file != null && FileCanBeProcessed(file))
                            {
                                await ProcessFileSizeAndContent(file, file.Length());
                            }
                            else
                            {
                                // Rejected files are released here; accepted files are disposed by
                                // the matcher itself.
                                file.Dispose();
                            }
                        }
                        catch (Exception exception)
                        {
                            // A failing path is recorded and the loop moves on to the next one, so
                            // one bad file does not stop the scan.
                            string info = "Error At ProcessFiles Method In FileScanner - " + filePath + " : " + exception.Message;
                            ErrorData.Add(info);
                            ErrorData.Add("\n--------------------------\n");
                        }
                        finally
                        {
                            // Counted in finally, so skipped and failed paths still advance the
                            // progress percentage.
                            counter++;
                        }
                    }
                    startIndex += batchSize;
                    // FilesData persists across batches, so a file can be matched with one from an
                    // earlier batch; the earlier file is then added in the batch where its match
                    // appears.
                    ServicesContainer.FileStorageContextService.AddFiles(TempDuplicateModels);
                    int curProgress = ((counter * 100) / total_files_count);
                    progress.Report(curProgress);
                }

                // Clears the keyed stores so the next scan on this instance starts with no
                // remembered keys.
                DisposeFileReferences();
            }
        }

        /// <summary>
        /// Similar-image scan: each accepted file is reduced to a feature record by
        /// ProcessImageSimilarity, and grouping runs once after the last batch. Batches of 5 make
        /// progress reports frequent. Progress is rounded up and clamped to 0..100, so 7 files
        /// report 72 (ceiling of 71.43) and then 100.
        /// </summary>
        internal async Task ProcessSimilarImageFiles(HashSet<string> filePaths, IProgress<ScanProgress> progress)
        {
            string[] filePathsArray = filePaths.ToArray();
            int total_files_count = filePathsArray.Length;

            if (total_files_count > 0)
            {
                int counter = 0;
                int batchSize = 5;
                int startIndex = 0;

                while (startIndex < total_files_count)
                {
                    // Reports the last accepted path of the batch. It stays empty when no file in
                    // the batch passed the size rule, and it is set before decoding, so a path
                    // that then fails is still reported.
                    string statusPath = string.Empty;
                    IEnumerable<string> batch = filePathsArray.Skip(startIndex).Take(batchSize);
                    foreach (string filePath in batch)
                    {
                        try
                        {
                            Java.IO.File file = new(filePath);
                            if (file != null && FileCanBeProcessed(file))
                            {
                                statusPath = filePath;
                                await ProcessImageSimilarity(file, file.Length());
                            }
                            else
                            {
                                file.Dispose();
                            }
                        }
                        catch (Exception exception)
                        {
                            string info = "Error At ProcessSimilarImageFiles Method In FileScanner - " + filePath + " : " + exception.Message;
                            ErrorData.Add(info);
                            ErrorData.Add("\n--------------------------\n");
                        }
                        finally
                        {
                            counter++;
                        }
                    }
                    startIndex += batchSize;
                    int curProgress = (int)Math.Ceiling((counter * 100.0) / total_files_count);
                    curProgress = Math.Clamp(curProgress, 0, 100);
                    progress.Report(new ScanProgress(curProgress, statusPath));
                }

                // Grouping runs only once every image is loaded, since it compares all pairs. All
                // groups are then stored in one call, on a list reset so no earlier scan's matches
                // are stored again.
                TempDuplicateModels = [];
                ProcessGroupedSimilarImageFiles();

                ServicesContainer.FileStorageContextService.AddFiles(TempDuplicateModels);

                DisposeFileReferences();
            }
        }

        /// <summary>
        /// Name-based and size-based scans that never read file content, run on a thread-pool
        /// thread through Task.Run. The algorithm value in CommonPageData chooses the matcher for
        /// each file, and an accepted file under any other value is only counted. Progress is
        /// integer percent, so 150 files report 66 and then 100.
        /// </summary>
        protected async Task ProcessFilesNonSameContent(HashSet<string> filePathsSet, IProgress<int> progress)
        {
            await Task.Run(() =>
            {
                int total_files_count = filePathsSet.Count;

                if (total_files_count > 0)
                {
                    int counter = 0;
                    int batchSize = 100;
                    int startIndex = 0;

                    while (startIndex < total_files_count)
                    {
                        TempDuplicateModels = [];
                        // Batches are taken by position from the set's enumeration order,
                        // re-enumerating the set from its start for each batch.
                        IEnumerable<string> batch = filePathsSet.Skip(startIndex).Take(batchSize);
                        foreach (string filePath in batch)
                        {
                            try
                            {
                                Java.IO.File file = new(filePath);
                                if (file != null && FileCanBeProcessed(file))
                                {
                                    if (CommonPageData.DuplicateScanAlgorithmType == CommonPageData.ScanAlgorithmType.SameNameAlgo)
                                    {
                                        ProcessFileByName(file, file.Length());
                                    }
                                    else if (CommonPageData.DuplicateScanAlgorithmType == CommonPageData.ScanAlgorithmType.SameNameAndSizeAlgo)
                                    {
                                        ProcessFileBySameNameSize(file);
                                    }
                                    else if (CommonPageData.DuplicateScanAlgorithmType == CommonPageData.ScanAlgorithmType.SameSizeAlgo)
                                    {
                                        ProcessFilesBySameSize(file);
                                    }
                                }
                                else
                                {
                                    file.Dispose();
                                }
                            }
                            catch (Exception exception)
                            {
                                string info = "Error At ProcessFiles Method In FileScanner - " + filePath + " : " + exception.Message;
                                ErrorData.Add(info);
                                ErrorData.Add("\n--------------------------\n");
                            }
                            finally
                            {
                                counter++;
                            }
                        }
                        startIndex += batchSize;

                        // Flushed per batch like ProcessFiles; FileNonHashStore and FileHashStore
                        // persist across batches, so a match can pair files from different
                        // batches.
                        ServicesContainer.FileStorageContextService.AddFiles(TempDuplicateModels);

                        int curProgress = ((counter * 100) / total_files_count);
                        progress.Report(curProgress);
                    }

                    DisposeFileReferences();
                }
            });
        }

        /// <summary>
        /// Pairs the current file with the first earlier file of the same size, hashes both with
        /// FileCheck.GetXhash, and records each one that gets a positive hash, so a later grouping
        /// by Hash can separate same-size files with different content. The stored path is never
        /// replaced: with three files of one size, the first is hashed and added twice, once
        /// alongside each later file. A file of a size not seen before is only remembered, not
        /// hashed.
        /// </summary>
        private async Task ProcessFileSizeAndContent(Java.IO.File current_file, long file_size)
        {
            if (FilesData.ContainsKey(file_size))
            {
                string oldFilePath = FilesData[file_size];

                using (Java.IO.File mainfile = new(oldFilePath))
                {
                    long hash = await FileCheck.GetXhash(mainfile);
                    // A hash of zero or less leaves that file out, while the other file of the
                    // pair may still be added.
                    if (hash > 0)
                    {
                        // Creation time is read through System.IO.File by path; the text uses the
                        // invariant culture so month names do not depend on device language, and
                        // the raw value is kept alongside it.
                        var dt_created = File.GetCreationTime(mainfile.Path);
                        var dt_created_str = dt_created.ToString("MMMM dd, yyyy - hh:mm tt", System.Globalization.CultureInfo.InvariantCulture);

                        DuplicateItemModel dupeFileItem = new()
                        {
                            Name = mainfile.Name,
                            Path = mainfile.Path,
                            Size = mainfile.Length(),
                            CreatedDate = dt_created_str,
                            CreatedDateStamp = dt_created,
                            Hash = hash
                        };
                        TempDuplicateModels.Add(dupeFileItem);
                    }

                    long current_hash = await FileCheck.GetXhash(current_file);
                    if (current_hash > 0)
                    {
                        var dt_created = File.GetCreationTime(current_file.Path);
                        var dt_created_str = dt_created.ToString("MMMM dd, yyyy - hh:mm tt", System.Globalization.CultureInfo.InvariantCulture);

                        DuplicateItemModel dupeFileItem = new()
                        {
                            Name = current_file.Name,
                            Path = current_file.Path,
                            Size = current_file.Length(),
                            CreatedDate = dt_created_str,
                            CreatedDateStamp = dt_created,
                            Hash = current_hash
                        };
                        TempDuplicateModels.Add(dupeFileItem);
                    }
                }
            }
            else
            {
                FilesData.Add(file_size, current_file.Path);
            }
            // Disposed in both branches; only the path string is kept in FilesData, so the Java
            // object is no longer needed.
            current_file.Dispose();
        }

        /// <summary>
        /// Decodes the file to a bitmap and stores one feature record in imagesDataList; a file
        /// that does not decode adds nothing. The crop colour comes from the full colour bitmap
        /// before grayscale conversion. Every other feature comes from the grayscale image, whose
        /// height becomes the bucket key used by both grouping passes.
        /// </summary>
        private async Task ProcessImageSimilarity(Java.IO.File file, long file_size)
        {
            IImageIOService ioService = ServicesContainer.ImageIOService;
            IImageOperations imageOperationsService = ServicesContainer.ImageOperations;
            IImageMath imageMathService = ServicesContainer.ImageMath;

            // The using declarations dispose the bitmap and the grayscale image when the method
            // returns, after all features have been read.
            using var bitmap = await ioService.LoadBitmapFromBufferAsync(file);

            if (bitmap != null)
            {
                DateTimeOffset dt_created_stamp = File.GetCreationTime(file.Path);
                ImageData imageDataModel = new()
                {
                    Name = file.Name,
                    Path = file.Path,
                    Size = file_size,
                    CreatedStampDate = dt_created_stamp
                };

                var crop_color = imageOperationsService.GetCropRectAverageColor(bitmap);
                imageDataModel.CropColor = crop_color;

                using var image = imageOperationsService.ConvertToGrayScale(bitmap, 100);
                if (image != null)
                {
                    var region_averages = imageMathService.GetFiveRegionAverages(image);
                    var mpoint_delta = imageMathService.GetMpointDelta(image);
                    var arch_spiro_delta = imageMathService.GetArchSpiroDelta(image);
                    var phval = imageMathService.GetPHash(image);

                    imageDataModel.Height = image.Height;
                    // Region averages are truncated to int, so the grouping tolerances compare
                    // whole values.
                    imageDataModel.TL = (int)region_averages.TL;
                    imageDataModel.TR = (int)region_averages.TR;
                    imageDataModel.CentreAVG = (int)region_averages.Centre;
                    imageDataModel.BL = (int)region_averages.BL;
                    imageDataModel.BR = (int)region_averages.BR;
                    imageDataModel.ArchSpiroDelta = arch_spiro_delta;
                    imageDataModel.CentreDelta = mpoint_delta;
                    imageDataModel.PHash = phval;

                    imagesDataList.Add(imageDataModel);
                }
            }
            file.Dispose();
        }

        /// <summary>
        /// Turns the groups from GroupFinal, called with tol 10 and rmsTol 5, into
        /// DuplicateItemModels. Each model carries its group's SimHash, which is the only field
        /// tying the members of one group together. Groups of a single image that GroupFinal
        /// returns are added too.
        /// </summary>
        private void ProcessGroupedSimilarImageFiles()
        {
            var groups = GroupFinal(imagesDataList, 10, 5);

            foreach (var group in groups)
            {
                foreach (var sample in group)
                {
                    var dt_created = sample.CreatedStampDate.DateTime.ToString("MMMM dd, yyyy - hh:mm tt", System.Globalization.CultureInfo.InvariantCulture);
                    DuplicateItemModel dupeFileItem = new()
                    {
                        Name = sample.Name,
                        Size = sample.Size,
                        Path = sample.Path,
                        CreatedDate = dt_created,
                        CreatedDateStamp = sample.CreatedStampDate,
                        SimHash = sample.SimHash
                    };
                    TempDuplicateModels.Add(dupeFileItem);
                }
            }

            // imagesDataList is emptied so a later scan on this instance does not regroup old
            // images.
            groups.Clear();
            imagesDataList.Clear();
        }

        /// <summary>
        /// First grouping pass. Images are bucketed by height and compared only within a bucket. A
        /// pair is linked when all eight checks pass, or when the pHash distance alone is at most
        /// 5. The checks are pHash distance at most 12, the five region averages and CentreDelta
        /// each within tol, and ArchSpiroDelta within rmsTol. Linked images form connected
        /// components, so A and C share a group when both link to B even if they fail against each
        /// other. Every image lands in exactly one group, including groups of one.
        /// </summary>
        List<List<ImageData>> GroupByPhaseOne(
            IEnumerable<ImageData>? samples,
            int tol = 10,
            int rmsTol = 5)
        {
            if (samples == null) return [];

            var source = samples.ToList();
            if (source.Count == 0) return [];

            var allGroups = new List<List<ImageData>>();
            IImageMath math = ServicesContainer.ImageMath;

            // Carries each item's input index so a bucket can be restored to input order; GroupBy
            // yields buckets in order of first appearance.
            var heightGroups = source
                .Select((s, idx) => (s, idx))
                .GroupBy(x => x.s.Height);

            foreach (var g in heightGroups)
            {
                var items = g.OrderBy(x => x.idx).Select(x => x.s).ToList();
                int n = items.Count;
                if (n == 0) continue;

                // Adjacency lists; each accepted pair is added in both directions so the traversal
                // treats links as undirected.
                var adj = new List<int>[n];
                for (int i = 0; i < n; i++) adj[i] = new List<int>();

                for (int i = 0; i < n; i++)
                {
                    for (int j = i + 1; j < n; j++)
                    {
                        var A = items[i];
                        var B = items[j];

                        // For example, pHash distance 8 with TL differing by 15 and the rest in
                        // range gives 7 and no link; pHash distance 4 links the pair whatever the
                        // other seven checks give.
                        int criteriaMet = 0;
                        var phashDistance = math.GetHammingDistance(A.PHash, B.PHash);

                        if (phashDistance <= 12) criteriaMet++;
                        if (Math.Abs(A.CentreAVG - B.CentreAVG) <= tol) criteriaMet++;
                        if (Math.Abs(A.TL - B.TL) <= tol) criteriaMet++;
                        if (Math.Abs(A.TR - B.TR) <= tol) criteriaMet++;
                        if (Math.Abs(A.BL - B.BL) <= tol) criteriaMet++;
                        if (Math.Abs(A.BR - B.BR) <= tol) criteriaMet++;
                        if (Math.Abs(A.ArchSpiroDelta - B.ArchSpiroDelta) <= rmsTol) criteriaMet++;
                        if (Math.Abs(A.CentreDelta - B.CentreDelta) <= tol) criteriaMet++;

                        if (criteriaMet == 8)
                        {
                            adj[i].Add(j);
                            adj[j].Add(i);
                        }
                        else if (phashDistance <= 5)
                        {
                            adj[i].Add(j);
                            adj[j].Add(i);
                        }
                    }
                }

                // Breadth-first traversal from each unvisited image collects its component;
                // marking an image when it is enqueued keeps it from entering the queue twice.
                var visited = new bool[n];

                for (int i = 0; i < n; i++)
                {
                    if (visited[i]) continue;

                    // Records visit order; it is re-sorted by index below.
                    var stack = new List<int>();
                    var q = new Queue<int>();
                    visited[i] = true;
                    q.Enqueue(i);

                    while (q.Count > 0)
                    {
                        int u = q.Dequeue();
                        stack.Add(u);

                        foreach (int v in adj[u])
                        {
                            if (!visited[v])
                            {
                                visited[v] = true;
                                q.Enqueue(v);
                            }
                        }
                    }

                    // Sorting by index puts the group's members back in input order.
                    var group = stack
                        .OrderBy(ix => ix)
                        .Select(ix => items[ix])
                        .ToList();

                    // The group id is the 32-bit XxHash of a fresh random Guid, so ids differ on
                    // every run and are distinct only with high probability; it is written to each
                    // member's SimHash.
                    var simHash = Guid.NewGuid();
                    var hashnew = XxHash32.HashToUInt32(simHash.ToByteArray());

                    for (int ix = 0; ix < group.Count; ix++)
                    {
                        ImageData item = group[ix];
                        item.SimHash = hashnew;
                    }
                    allGroups.Add(group);
                }
            }

            return allGroups;
        }

        /// <summary>
        /// Final grouping. Multi-image groups from GroupByPhaseOne are kept unchanged. Images left
        /// alone get a second pass by height bucket, linked when crop chroma delta is at most 2 and
        /// pHash distance at most 12, and split into components the same way. Every component of
        /// that pass is returned with a new SimHash, including single images. A singleton whose
        /// height no other singleton shares is dropped from the result.
        /// </summary>
        List<List<ImageData>> GroupFinal(IEnumerable<ImageData>? samples, int tol = 10, int rmsTol = 5)
        {
            IImageMath math = ServicesContainer.ImageMath;
            if (samples == null) return [];

            var source = samples.ToList();
            if (source.Count == 0) return [];

            var phaseOneGroups = GroupByPhaseOne(source, tol, rmsTol);//initial unrefined groups
            if (phaseOneGroups.Count == 0) return phaseOneGroups;

            var allGroups = new List<List<ImageData>>();
            // Singletons are tracked by path with case-insensitive comparison, and a null path is
            // keyed as an empty string.
            var singletonFilePaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var group in phaseOneGroups)
            {
                if (group.Count == 1)
                {
                    singletonFilePaths.Add(group[0].Path ?? string.Empty);
                    continue;
                }

                allGroups.Add(group);
            }

            if (singletonFilePaths.Count == 0)
                return allGroups;

            // Looks the singletons up again in source to work on the original records in input
            // order.
            var singletonimagedatas = source
                .Where(s => singletonFilePaths.Contains(s.Path ?? string.Empty))
                .ToList();

            if (singletonimagedatas.Count == 0)
                return allGroups;

            // Buckets holding one image are removed, since there is nothing to compare them with.
            var colorGroups = GroupByHeight(singletonimagedatas).Where(group => group.Count >= 2);
            foreach (var colorGroup in colorGroups)
            {
                int n = colorGroup.Count;
                if (n == 0) continue;

                var adj = new List<int>[n];
                for (int i = 0; i < n; i++) adj[i] = [];

                for (int i = 0; i < n; i++)
                {
                    for (int j = i + 1; j < n; j++)
                    {
                        var A = colorGroup[i];
                        var B = colorGroup[j];

                        var color_delta = math.GetCropChromaDelta(A.CropColor, B.CropColor);

                        var phashDistance = math.GetHammingDistance(A.PHash, B.PHash);

                        // A pair needs both a close crop colour and a close pHash; unlike the
                        // first pass, neither check alone is enough.
                        bool colorCriteriaMet = color_delta <= 2;
                        bool phashCriteriaMet = phashDistance <= 12;

                        if (colorCriteriaMet && phashCriteriaMet)
                        {
                            adj[i].Add(j);
                            adj[j].Add(i);
                        }
                    }
                }

                var visited = new bool[n];

                for (int i = 0; i < n; i++)
                {
                    if (visited[i]) continue;

                    var stack = new List<int>();
                    var q = new Queue<int>();
                    visited[i] = true;
                    q.Enqueue(i);

                    while (q.Count > 0)
                    {
                        int u = q.Dequeue();
                        stack.Add(u);

                        foreach (int v in adj[u])
                        {
                            if (!visited[v])
                            {
                                visited[v] = true;
                                q.Enqueue(v);
                            }
                        }
                    }

                    var refinedGroup = stack
                        .OrderBy(ix => ix)
                        .Select(ix => colorGroup[ix])
                        .ToList();

                    // Always true for a traversal component, so an unlinked image here still
                    // becomes a group of one with a new SimHash replacing its first-pass value.
                    if (refinedGroup.Count > 0)
                    {
                        var simHash = Guid.NewGuid();
                        var hashnew = XxHash32.HashToUInt32(simHash.ToByteArray());
                        for (int ix = 0; ix < refinedGroup.Count; ix++)
                        {
                            ImageData item = refinedGroup[ix];
                            item.SimHash = hashnew;
                        }
                        allGroups.Add(refinedGroup);
                    }
                }
            }

            return allGroups;
        }

        /// <summary>
        /// Buckets images by Height in order of first appearance and keeps input order inside each
        /// bucket. For example, heights 100, 80, 100 give [[first, third], [second]]. Null or empty
        /// input returns an empty list.
        /// </summary>
        List<List<ImageData>> GroupByHeight(IEnumerable<ImageData>? samples)
        {
            if (samples == null)
                return [];

            Dictionary<int, (int firstSeenIndex, List<ImageData> items)> byHeight = [];

            int globalIndex = 0;

            foreach (var s in samples)
            {
                if (!byHeight.TryGetValue(s.Height, out var bucket))
                {
                    byHeight.Add(s.Height, (globalIndex, [s]));
                }
                else
                {
                    // The tuple held in the dictionary is a copy, but its list is a reference, so
                    // adding here grows the stored bucket.
                    bucket.items.Add(s);
                }
                globalIndex++;
            }

            if (globalIndex == 0)
                return [];

            List<List<ImageData>> result = new(byHeight.Count);

            foreach (var kv in byHeight.OrderBy(k => k.Value.firstSeenIndex))
            {
                result.Add(kv.Value.items);
            }
            return result;
        }

        /// <summary>
        /// Same-name scan: the invariant lower-cased file name is the key, so Photo.JPG and
        /// photo.jpg match. The first path with a name is stored, and each later file with that
        /// name is recorded together with that first file, which is added again for every later
        /// match. No hash field is set on either entry.
        /// </summary>
        private void ProcessFileByName(Java.IO.File current_file, long file_size)
        {
            if (FileNonHashStore.ContainsKey(current_file.Name.ToLowerInvariant()))
            {
                string oldFilePath = FileNonHashStore[current_file.Name.ToLowerInvariant()];

                // The earlier file is opened only to read its name, path, size and creation time.
                using (Java.IO.File mainfile = new(oldFilePath))
                {
                    var dt = File.GetCreationTime(mainfile.Path);
                    var dt_str = dt.ToString("MMMM dd, yyyy - hh:mm tt", System.Globalization.CultureInfo.InvariantCulture);

                    DuplicateItemModel dupeFileItem = new()
                    {
                        Name = mainfile.Name,
                        Path = mainfile.Path,
                        Size = mainfile.Length(),
                        CreatedDate = dt_str,
                        CreatedDateStamp = dt
                    };
                    TempDuplicateModels.Add(dupeFileItem);

                    var dt_current = File.GetCreationTime(current_file.Path);
                    var dt_current_str = dt_current.ToString("MMMM dd, yyyy - hh:mm tt", System.Globalization.CultureInfo.InvariantCulture);

                    DuplicateItemModel dupeFileItem2 = new()
                    {
                        Name = current_file.Name,
                        Path = current_file.Path,
                        Size = current_file.Length(),
                        CreatedDate = dt_current_str,
                        CreatedDateStamp = dt_current
                    };
                    TempDuplicateModels.Add(dupeFileItem2);
                }
            }
            else
            {
                FileNonHashStore.Add(current_file.Name.ToLowerInvariant(), current_file.Path);
            }
            current_file.Dispose();
        }

        /// <summary>
        /// The key is the lower-cased name followed directly by the byte length, for example
        /// photo.jpg of 2048 bytes gives photo.jpg2048. It is stored as NSHash on both entries of a
        /// match.
        /// </summary>
        private void ProcessFileBySameNameSize(Java.IO.File current_file)
        {
            var file_info = $"{current_file.Name.ToLowerInvariant()}{current_file.Length()}";

            if (FileNonHashStore.ContainsKey(file_info))
            {
                string oldFilePath = FileNonHashStore[file_info];

                using (Java.IO.File mainfile = new(oldFilePath))
                {
                    var dt = File.GetCreationTime(mainfile.Path);
                    var dt_str = dt.ToString("MMMM dd, yyyy - hh:mm tt", System.Globalization.CultureInfo.InvariantCulture);

                    DuplicateItemModel dupeFileItem = new()
                    {
                        Name = mainfile.Name,
                        Path = mainfile.Path,
                        Size = mainfile.Length(),
                        CreatedDate = dt_str,
                        CreatedDateStamp = dt,
                        NSHash = file_info
                    };
                    TempDuplicateModels.Add(dupeFileItem);

                    var dt_current = File.GetCreationTime(current_file.Path);
                    var dt_current_str = dt_current.ToString("MMMM dd, yyyy - hh:mm tt", System.Globalization.CultureInfo.InvariantCulture);

                    DuplicateItemModel dupeFileItem2 = new()
                    {
                        Name = current_file.Name,
                        Path = current_file.Path,
                        Size = current_file.Length(),
                        CreatedDate = dt_current_str,
                        CreatedDateStamp = dt_current,
                        NSHash = file_info
                    };
                    TempDuplicateModels.Add(dupeFileItem2);
                }
            }
            else
            {
                FileNonHashStore.Add(file_info, current_file.Path);
            }
            current_file.Dispose();
        }

        /// <summary>
        /// Same-size scan: matches purely on byte length without reading content, so files of equal
        /// size are reported together whatever they contain.
        /// </summary>
        private void ProcessFilesBySameSize(Java.IO.File current_file)
        {
            long file_size = current_file.Length();
            if (FileHashStore.ContainsKey(file_size))
            {
                string oldFilePath = FileHashStore[file_size];

                using (Java.IO.File mainfile = new(oldFilePath))
                {
                    var dt = File.GetCreationTime(mainfile.Path);
                    var dt_str = dt.ToString("MMMM dd, yyyy - hh:mm tt", System.Globalization.CultureInfo.InvariantCulture);

                    DuplicateItemModel dupeFileItem = new()
                    {
                        Name = mainfile.Name,
                        Path = mainfile.Path,
                        Size = mainfile.Length(),
                        CreatedDate = dt_str,
                        CreatedDateStamp = dt
                    };
                    TempDuplicateModels.Add(dupeFileItem);

                    var dt_current = File.GetCreationTime(current_file.Path);
                    var dt_current_str = dt_current.ToString("MMMM dd, yyyy - hh:mm tt", System.Globalization.CultureInfo.InvariantCulture);

                    DuplicateItemModel dupeFileItem2 = new()
                    {
                        Name = current_file.Name,
                        Path = current_file.Path,
                        Size = current_file.Length(),
                        CreatedDate = dt_current_str,
                        CreatedDateStamp = dt_current
                    };
                    TempDuplicateModels.Add(dupeFileItem2);
                }
            }
            else
            {
                FileHashStore.Add(file_size, current_file.Path);
            }
            current_file.Dispose();
        }

        /// <summary>
        /// Builds display rows. For each group it adds a separator row with a 1-based ID, then one
        /// row per file copying only Name, Path and Size. The first file is the main file and
        /// starts unchecked, and the rest start checked. For example, groups {a, b, c} and {d, e}
        /// give separator 1, a, b (checked), c (checked), separator 2, d, e (checked). Collected
        /// errors are then written out, and exceptions are logged and swallowed, leaving any rows
        /// already added.
        /// </summary>
        protected async Task AggregateResults<T>(IEnumerable<IGrouping<T, DuplicateItemModel>> groups)
        {
            try
            {
                // Clears only the same-size store; the other keyed stores are cleared by
                // DisposeFileReferences.
                FileHashStore.Clear();

                int savable_dupe_counter = 1;
                foreach (var group in groups)
                {
                    bool isFirstItem = true;

                    DuplicateItemModel group_seperator_item = new()
                    {
                        ID = savable_dupe_counter,
                        IsGroupSeperatorItem = true
                    };
                    DupeFilesList.Add(group_seperator_item);

                    foreach (var file in group)
                    {
                        DuplicateItemModel dupeFileItem = new()
                        {
                            Name = file.Name,
                            Path = file.Path,
                            Size = file.Size
                        };

                        if (isFirstItem)
                        {
                            dupeFileItem.IsMainFile = true;
                            dupeFileItem.CheckedState = false;
                        }
                        else
                        {
                            dupeFileItem.CheckedState = true;
                        }

                        DupeFilesList.Add(dupeFileItem);
                        isFirstItem = false;
                    }
                    savable_dupe_counter++;
                }
                await LogResultsToFile();
            }
            catch (Exception e1)
            {
                Serilog.Log.Information("Exception at AggregateResults method - " + e1.Message);
            }
        }

        /// <summary>
        /// Same as AggregateResults, except every row, the main file included, starts unchecked.
        /// </summary>
        protected async Task AggregateResultsUnChecked<T>(IEnumerable<IGrouping<T, DuplicateItemModel>> groups)
        {
            try
            {
                FileHashStore.Clear();

                int savable_dupe_counter = 1;
                foreach (var group in groups)
                {
                    bool isFirstItem = true;
                    DuplicateItemModel group_seperator_item = new()
                    {
                        ID = savable_dupe_counter,
                        IsGroupSeperatorItem = true
                    };
                    DupeFilesList.Add(group_seperator_item);

                    foreach (var file in group)
                    {
                        DuplicateItemModel dupeFileItem = new()
                        {
                            Name = file.Name,
                            Path = file.Path,
                            Size = file.Size
                        };

                        if (isFirstItem)
                        {
                            dupeFileItem.IsMainFile = true;
                        }

                        dupeFileItem.CheckedState = false;

                        DupeFilesList.Add(dupeFileItem);
                        isFirstItem = false;
                    }
                    savable_dupe_counter++;
                }
                await LogResultsToFile();
            }
            catch (Exception e1)
            {
                Serilog.Log.Information("Exception at AggregateResultsUnChecked method - " + e1.Message);
            }
        }

        /// <summary>
        /// Writes the collected errors and then clears them so a later call does not write them
        /// again; with no errors, nothing is written.
        /// </summary>
        private async Task LogResultsToFile()
        {
            if (ErrorData?.Count > 0)
            {
                await FileUtility.LogErrorData(ErrorData);
                ErrorData.Clear();
            }
        }

        /// <summary>
        /// Empties the three keyed stores so a following scan cannot match against paths from this
        /// one; imagesDataList and ErrorData are not touched here.
        /// </summary>
        protected void DisposeFileReferences()
        {
            FilesData.Clear();
            FileHashStore.Clear();
            FileNonHashStore.Clear();
        }
    }
}

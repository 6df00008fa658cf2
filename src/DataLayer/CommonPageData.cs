/*
 * Static settings for the app, built on SettingsData. Prices, custom extensions, the license flag
 * and the similar-image warning are kept in Xamarin.Essentials Preferences. Storage choice,
 * auto-selection, deletion prompt, scan algorithm, review threshold, rating and first-launch flags
 * are kept as strings in named SharedPreferences files and mapped to and from enums. Every getter
 * re-reads storage and overwrites its static backing field, so a field holds only the last value
 * read or written. Setters update the field and persist through the matching SettingsData handle,
 * and changes are seen on the next get.
 */
using Android.Content;
using Android.Graphics;
using Android.Provider;
using Android.Text;
using Android.Views;
using AndroidX.DocumentFile.Provider;
using DCAndroid.Data.Models;
using System;
using Xamarin.Essentials;
using static Android.Provider.DocumentsContract;
using DocumentFile = AndroidX.DocumentFile.Provider.DocumentFile;

namespace DCAndroidPort.DataLayer
{
    public class CommonPageData : SettingsData
    {
        #region KEYS
        /// <summary>
        /// Keys for the Xamarin.Essentials Preferences store. The SharedPreferences-backed settings
        /// further down write their file and key names inline.
        /// </summary>
        const string Key_OneTimePriceFormatted = "OneTimePriceFormatted";
        const string Key_SubscriptionPriceFormatted = "SubscriptionPriceFormatted";
        const string Key_CustomExtensions = "CustomExtensions";
        const string Key_Subscribed = "Subscribed";
        const string Key_ExcludedFileSizes = "ExcludedFileSizes";
        const string Key_SimilarImageWarningDisabled = "SimilarImageWarningDisabled";
        #endregion KEYS

        public static string OneTimePriceFormatted
        {
            get
            {
                // Read from storage each time; the value is null until a price has been stored.
                oneTimePriceFormatted = Preferences.Get(Key_OneTimePriceFormatted, null);

                return oneTimePriceFormatted;
            }
            set
            {
                oneTimePriceFormatted = value;
                Preferences.Set(Key_OneTimePriceFormatted, oneTimePriceFormatted);
            }
        }

        public static string SubscriptionPriceFormatted
        {
            get
            {
                subscriptionPriceFormatted = Preferences.Get(Key_SubscriptionPriceFormatted, null);

                return subscriptionPriceFormatted;
            }
            set
            {
                subscriptionPriceFormatted = value;
                Preferences.Set(Key_SubscriptionPriceFormatted, subscriptionPriceFormatted);
            }
        }


        /// <summary>
        /// Looks up the localized text_files string from the application context, so no Activity is
        /// needed.
        /// </summary>
        public static string GetFilesText()
        {
            return Android.App.Application.Context.Resources.GetText(Resource.String.text_files);
        }


        static string oneTimePriceFormatted;
        static string subscriptionPriceFormatted;

        public static bool SimilarImageWarningDisabled
        {
            get
            {
                // Defaults to false, so the warning stays enabled until something sets this to
                // true.
                return Preferences.Get(Key_SimilarImageWarningDisabled, false);
            }
            set
            {
                Preferences.Set(Key_SimilarImageWarningDisabled, value);
            }
        }

        public static string CustomExtensionsData
        {
            get
            {
                // Null until a value is stored. The string is returned exactly as stored, with no
                // parsing here.
                customExtensionsData = Preferences.Get(Key_CustomExtensions, null);
                return customExtensionsData;
            }

            set
            {
                customExtensionsData = value;
                Preferences.Set(Key_CustomExtensions, customExtensionsData);
            }
        }

        static string customExtensionsData;



        /// <summary>
        /// Cache only; the getter below overwrites it from storage on every read.
        /// </summary>
        static bool _isAnyLicensePurchased;
        public static bool IsAnyLicensePurchased
        {
            get
            {
                // Stored under the Subscribed key, and false when nothing has been stored.
                _isAnyLicensePurchased = Preferences.Get(Key_Subscribed, false);
                return _isAnyLicensePurchased;
            }
            set
            {
                _isAnyLicensePurchased = value;
                Preferences.Set(Key_Subscribed, value);
            }
        }


        /// <summary>
        /// Stored by member name under ExcludedFileSizes. Renaming a member changes the stored
        /// string, and names stored earlier then fall to the getter's default branch.
        /// </summary>
        public enum FileSizeExclusionType
        {
            None,
            Tiny,
            Small,
            Medium,
            Large
        }

        static FileSizeExclusionType excludedFileSizeType;

        public static FileSizeExclusionType ExcludedFileSizeType
        {
            get
            {
                // The switch maps the stored name back to the enum. An unknown string reaches
                // default and returns whatever excludedFileSizeType already held, which is None if
                // nothing has been read or written yet in this process.
                string pref = Preferences.Get(Key_ExcludedFileSizes, "None");
                switch (pref)
                {
                    case "None":
                        excludedFileSizeType = FileSizeExclusionType.None;
                        break;

                    case "Tiny":
                        excludedFileSizeType = FileSizeExclusionType.Tiny;
                        break;

                    case "Small":
                        excludedFileSizeType = FileSizeExclusionType.Small;
                        break;

                    case "Medium":
                        excludedFileSizeType = FileSizeExclusionType.Medium;
                        break;

                    case "Large":
                        excludedFileSizeType = FileSizeExclusionType.Large;
                        break;
                    default:
                        break;
                }

                return excludedFileSizeType;
            }
            set
            {
                excludedFileSizeType = value;
                // ToString gives the member name, for example Medium, which is the string the
                // getter's switch expects.
                Preferences.Set(Key_ExcludedFileSizes, excludedFileSizeType.ToString());
            }
        }

        public enum ScanType
        {
            ImageScan,
            AudioScan,
            VideoScan,
            DocScan,
            APKScan,
            CustomScan
        }

        /// <summary>
        /// Held only in memory, unlike the other settings. It resets to ImageScan, the first
        /// member, whenever the process starts.
        /// </summary>
        public static ScanType SelectedScanType { get; set; }



        #region STORAGE SELECTION

        /// <summary>
        /// Persisted as fixed strings in StorageSelected, not by enum name. Each new member needs a
        /// branch in both accessors, or it is stored and read as InternalStorage.
        /// </summary>
        public enum StorageSelection
        {
            InternalStorage,
            ExternalSDCardStorage,
            CustomFolder,
            ParallelStorage,
            InternalPlusSDCard,
            USB
        }

        static StorageSelection storageSelected;
        public static StorageSelection StorageSelected
        {
            get
            {
                // Reads the MemoryPreference file directly rather than through
                // MemorySelectionPreference, so a read never triggers that handle's default write.
                // Null, InternalStorage or any unrecognised string gives InternalStorage.
                var selectedMemoryOption = Android.App.Application.Context.GetSharedPreferences("MemoryPreference", FileCreationMode.Private).GetString("SelectedMemoryOption", null);
                if (selectedMemoryOption == "SDCardStorage")
                {
                    storageSelected = StorageSelection.ExternalSDCardStorage;
                }
                else if (selectedMemoryOption == "CustomStorage")
                {
                    storageSelected = StorageSelection.CustomFolder;
                }
                else if (selectedMemoryOption == "ParallelStorage")
                {
                    storageSelected = StorageSelection.ParallelStorage;
                }
                else if (selectedMemoryOption == "InternalPlusSDCardStorage")
                {
                    storageSelected = StorageSelection.InternalPlusSDCard;
                }
                else if (selectedMemoryOption == "USB")
                {
                    // For USB this goes through the property setter, which sets the field and
                    // writes USB back to the file before the getter returns storageSelected.
                    StorageSelected = StorageSelection.USB;
                }
                else
                {
                    storageSelected = StorageSelection.InternalStorage;
                }

                return storageSelected;
            }
            set
            {
                // Each value is written as a fixed string that the getter recognises. For example,
                // CustomFolder is stored as CustomStorage and read back as CustomFolder. Any other
                // value, including InternalStorage, is stored as InternalStorage.
                storageSelected = value;
                // The first use of this handle in a process writes the InternalStorage default.
                // The PutString below is applied after that write, so the chosen value is what
                // remains.
                var selMemEditor = MemorySelectionPreference.Edit();
                if (value == StorageSelection.ExternalSDCardStorage)
                {
                    selMemEditor.PutString("SelectedMemoryOption", "SDCardStorage");
                    selMemEditor.Apply();
                }
                else if (value == StorageSelection.CustomFolder)
                {
                    selMemEditor.PutString("SelectedMemoryOption", "CustomStorage");
                    selMemEditor.Apply();
                }
                else if (value == StorageSelection.ParallelStorage)
                {
                    selMemEditor.PutString("SelectedMemoryOption", "ParallelStorage");
                    selMemEditor.Apply();
                }
                else if (value == StorageSelection.InternalPlusSDCard)
                {
                    selMemEditor.PutString("SelectedMemoryOption", "InternalPlusSDCardStorage");
                    selMemEditor.Apply();
                }
                else if (value == StorageSelection.USB)
                {
                    selMemEditor.PutString("SelectedMemoryOption", "USB");
                    selMemEditor.Apply();
                }
                else
                {
                    selMemEditor.PutString("SelectedMemoryOption", "InternalStorage");
                    selMemEditor.Apply();
                }

            }
        }
        #endregion STORAGE SELECTION

        #region DUPLICATES AUTO SELECTION

        public enum DuplicatesAutoSelection
        {
            Enabled,
            Disabled
        }

        static DuplicatesAutoSelection duplicatesAutoSelectionPreference;
        public static DuplicatesAutoSelection DuplicatesAutoSelectionPreference
        {
            get
            {
                // Only the exact string DASDisabled means Disabled; a missing key or any other
                // string reads as Enabled.
                string dupesSelPref = Android.App.Application.Context.GetSharedPreferences("DupesAutoSelectionStore", FileCreationMode.Private).GetString("DupesAutoSelectionPreference", null);
                if (dupesSelPref == "DASDisabled")
                {
                    duplicatesAutoSelectionPreference = DuplicatesAutoSelection.Disabled;
                }
                else
                {
                    duplicatesAutoSelectionPreference = DuplicatesAutoSelection.Enabled;
                }

                return duplicatesAutoSelectionPreference;
            }
            set
            {
                duplicatesAutoSelectionPreference = value;
                // Writes DASEnabled or DASDisabled, the two strings the getter tells apart.
                var dupesSelEditor = DupesSelectionPreference.Edit();
                if (value == DuplicatesAutoSelection.Enabled)
                {
                    dupesSelEditor.PutString("DupesAutoSelectionPreference", "DASEnabled");
                    dupesSelEditor.Apply();
                }
                else
                {
                    dupesSelEditor.PutString("DupesAutoSelectionPreference", "DASDisabled");
                    dupesSelEditor.Apply();
                }
            }
        }
        #endregion DUPLICATES AUTO SELECTION

        #region FILE DELETION PROMPT

        public enum FilesDeletionPrompt
        {
            Enabled,
            Disabled
        }

        static FilesDeletionPrompt filedeletionprompt;
        public static FilesDeletionPrompt FilesDeletionPromptPreference
        {
            get
            {
                // Only DelPromptDisabled turns the prompt off; a missing key or any other value
                // reads as Enabled.
                string filesDeletionPromptPref = Android.App.Application.Context.GetSharedPreferences("DeletionPromptStore", FileCreationMode.Private).GetString("DeletionPromptSetting", null);
                if (filesDeletionPromptPref == "DelPromptDisabled")
                {
                    filedeletionprompt = FilesDeletionPrompt.Disabled;
                }
                else
                {
                    filedeletionprompt = FilesDeletionPrompt.Enabled;
                }

                return filedeletionprompt;
            }
            set
            {
                filedeletionprompt = value;
                // As with the other handles, the first use writes the Enabled default before this
                // value is put and applied, so this value is what remains.
                var deletionPromptEditor = DeletionPromptPreference.Edit();
                if (value == FilesDeletionPrompt.Enabled)
                {
                    deletionPromptEditor.PutString("DeletionPromptSetting", "DelPromptEnabled");
                    deletionPromptEditor.Apply();
                }
                else
                {
                    deletionPromptEditor.PutString("DeletionPromptSetting", "DelPromptDisabled");
                    deletionPromptEditor.Apply();
                }
            }
        }


        #endregion FILE DELETION PROMPT

        #region SCAN ALGORITHM TYPE

        /// <summary>
        /// Members map to fixed strings in the accessors below, so renaming a member does not
        /// change stored data. A new member without its own branch is written as SameContent.
        /// </summary>
        public enum ScanAlgorithmType
        {
            SameContentAlgo,
            SameNameAlgo,
            SameNameAndSizeAlgo,
            SameSizeAlgo,
            SameAppearanceAlgo
        }

        static ScanAlgorithmType duplicateScanAlgorithmType;
        public static ScanAlgorithmType DuplicateScanAlgorithmType
        {
            get
            {
                // The stored strings drop the Algo suffix: SameName, SameNameSize, SameSize and
                // SameAppearance map to their algorithms. Anything else, including SameContent or
                // a missing key, gives SameContentAlgo.
                var algorithmType = Android.App.Application.Context.GetSharedPreferences("ScanTypePreferenceStore", FileCreationMode.Private).GetString("ScanTypeOption", null);
                if (algorithmType == "SameName")
                {
                    duplicateScanAlgorithmType = ScanAlgorithmType.SameNameAlgo;
                }
                else if (algorithmType == "SameNameSize")
                {
                    duplicateScanAlgorithmType = ScanAlgorithmType.SameNameAndSizeAlgo;
                }
                else if (algorithmType == "SameSize")
                {
                    duplicateScanAlgorithmType = ScanAlgorithmType.SameSizeAlgo;
                }
                else if (algorithmType == "SameAppearance")
                {
                    duplicateScanAlgorithmType = ScanAlgorithmType.SameAppearanceAlgo;
                }
                else
                {
                    duplicateScanAlgorithmType = ScanAlgorithmType.SameContentAlgo;
                }

                return duplicateScanAlgorithmType;
            }
            set
            {
                duplicateScanAlgorithmType = value;
                // SameContentAlgo has no branch of its own; it falls to the final else, which
                // writes SameContent.
                var scanTypeEditor = ScanTypePreference.Edit();
                if (value == ScanAlgorithmType.SameNameAlgo)
                {
                    scanTypeEditor.PutString("ScanTypeOption", "SameName");
                    scanTypeEditor.Apply();
                }
                else if (value == ScanAlgorithmType.SameNameAndSizeAlgo)
                {
                    scanTypeEditor.PutString("ScanTypeOption", "SameNameSize");
                    scanTypeEditor.Apply();
                }
                else if (value == ScanAlgorithmType.SameSizeAlgo)
                {
                    scanTypeEditor.PutString("ScanTypeOption", "SameSize");
                    scanTypeEditor.Apply();
                }
                else if (value == ScanAlgorithmType.SameAppearanceAlgo)
                {
                    scanTypeEditor.PutString("ScanTypeOption", "SameAppearance");
                    scanTypeEditor.Apply();
                }
                else
                {
                    scanTypeEditor.PutString("ScanTypeOption", "SameContent");
                    scanTypeEditor.Apply();
                }

            }
        }

        #endregion SCAN ALGORITHM TYPE

        #region DELETION REVIEW THRESHOLD

        static int reviewThreshold;
        public static int ReviewThreshold
        {
            get
            {
                // The count is stored as a string that defaults to 0 and is parsed here. The
                // setter always writes value.ToString(), which parses back to the same int;
                // int.Parse throws on text that is not an integer.
                var threshold = Android.App.Application.Context.GetSharedPreferences("DeletionSuccessCountStore", FileCreationMode.Private).GetString("DeletionSuccessCountSetting", "0");
                reviewThreshold = int.Parse(threshold);
                return reviewThreshold;
            }
            set
            {
                reviewThreshold = value;
                var prefEditor = DeletionSuccessCount.Edit();
                // Stored as text, matching the getter's int.Parse.
                prefEditor.PutString("DeletionSuccessCountSetting", value.ToString());
                prefEditor.Apply();
            }
        }

        #endregion DELETION REVIEW THRESHOLD

        #region RATING AND FIRST LAUNCH

        static string isRatingGiven;
        public static string IsRatingGiven
        {
            get
            {
                // Free text that defaults to no. Nothing here checks for yes or no, so callers
                // compare the string themselves.
                isRatingGiven = Android.App.Application.Context.GetSharedPreferences("RatingGivenStore", FileCreationMode.Private).GetString("RatingGivenSetting", "no");
                return isRatingGiven;
            }
            set
            {
                isRatingGiven = value;
                // The first use of RatingGiven in a process writes no, and the value put here is
                // applied after that.
                var prefEditor = RatingGiven.Edit();
                prefEditor.PutString("RatingGivenSetting", isRatingGiven);
                prefEditor.Apply();
            }
        }

        static string firstLaunch;
        public static string FirstLaunch
        {
            get
            {
                // Defaults to yes until the setter writes another string, so the first read on a
                // new install gives yes.
                firstLaunch = Android.App.Application.Context.GetSharedPreferences("IsFirstTimeStore", FileCreationMode.Private).GetString("IsFirstTimeSetting", "yes");
                return firstLaunch;
            }
            set
            {
                firstLaunch = value;
                var prefEditor = IsFirstTime.Edit();
                prefEditor.PutString("IsFirstTimeSetting", firstLaunch);
                prefEditor.Apply();
            }
        }

        #endregion RATING AND FIRST LAUNCH

    }
}

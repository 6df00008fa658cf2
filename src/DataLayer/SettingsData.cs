/*
 * Base class with lazily opened SharedPreferences handles, one per named settings file, used by
 * the static setters in CommonPageData. The first access to each protected property in a process
 * opens its file, writes that setting's default string into it and caches the handle in a static
 * field. Later accesses return the cached handle without writing. The handles are shared across
 * the process and are not tied to any instance.
 */
using Android.Content;
using Android.Net;
using Android.Provider;
using Android.Text;
using static Android.Provider.DocumentsContract;
using DocumentFile = AndroidX.DocumentFile.Provider.DocumentFile;

namespace DCAndroidPort.DataLayer
{
    public abstract class SettingsData
    {
        #region Storage Selection Preferences

        /// <summary>
        /// Null until first access, and shared across the process rather than held per instance.
        /// </summary>
        static ISharedPreferences memorySelectionPreference;
        protected static ISharedPreferences MemorySelectionPreference
        {
            get
            {
                // Assigning through the property setter fills the field before Edit is called, so
                // the second MemorySelectionPreference read returns it instead of recursing. The
                // InternalStorage default is then written and applied.
                if (memorySelectionPreference == null)
                {
                    MemorySelectionPreference = Android.App.Application.Context.GetSharedPreferences("MemoryPreference", FileCreationMode.Private);
                    var selMemEditor = MemorySelectionPreference.Edit();
                    selMemEditor.PutString("SelectedMemoryOption", "InternalStorage");
                    selMemEditor.Apply();
                }

                // Returns the cached handle; the default write above happens only on the call that
                // opened the file.
                return memorySelectionPreference;
            }
            set
            {
                // Setting a handle replaces the cached one. Setting null makes the next read
                // reopen the file and write the default again.
                memorySelectionPreference = value;
            }
        }
        #endregion Storage Selection Preferences

        #region Scan Type Preferences

        static ISharedPreferences _scantypePreference;
        protected static ISharedPreferences ScanTypePreference
        {
            get
            {
                if (_scantypePreference == null)
                {
                    // The default written here is SameContent, which CommonPageData maps to
                    // SameContentAlgo.
                    ScanTypePreference = Android.App.Application.Context.GetSharedPreferences("ScanTypePreferenceStore", FileCreationMode.Private);
                    var scanTypeEditor = ScanTypePreference.Edit();
                    scanTypeEditor.PutString("ScanTypeOption", "SameContent");
                    scanTypeEditor.Apply();
                }

                return _scantypePreference;
            }
            set
            {
                _scantypePreference = value;
            }
        }


        #endregion Scan Type Preferences

        #region Duplicates Auto Selection Preferences

        static ISharedPreferences dupesselectionpreference;
        protected static ISharedPreferences DupesSelectionPreference
        {
            get
            {
                if (dupesselectionpreference == null)
                {
                    // The default is DASEnabled, which reads back as Enabled.
                    DupesSelectionPreference = Android.App.Application.Context.GetSharedPreferences("DupesAutoSelectionStore", FileCreationMode.Private);
                    var dupesSelEditor = DupesSelectionPreference.Edit();
                    dupesSelEditor.PutString("DupesAutoSelectionPreference", "DASEnabled");
                    dupesSelEditor.Apply();
                }

                return dupesselectionpreference;
            }
            set
            {
                dupesselectionpreference = value;
            }
        }

        #endregion Duplicates Auto Selection Preferences

        #region File Deletion Prompt Preferences

        static ISharedPreferences deletionpromptpreference;
        protected static ISharedPreferences DeletionPromptPreference
        {
            get
            {
                if (deletionpromptpreference == null)
                {
                    // The default is DelPromptEnabled; only DelPromptDisabled reads back as
                    // Disabled.
                    DeletionPromptPreference = Android.App.Application.Context.GetSharedPreferences("DeletionPromptStore", FileCreationMode.Private);
                    var delPromptEditor = DeletionPromptPreference.Edit();
                    delPromptEditor.PutString("DeletionPromptSetting", "DelPromptEnabled");
                    delPromptEditor.Apply();
                }

                return deletionpromptpreference;
            }
            set
            {
                deletionpromptpreference = value;
            }
        }

        #endregion File Deletion Prompt Preferences

        #region Deletion Success Count
        static ISharedPreferences deletionSuccessCount;
        protected static ISharedPreferences DeletionSuccessCount
        {
            get
            {
                if (deletionSuccessCount == null)
                {
                    // The count is seeded as the string 0, which int.Parse in ReviewThreshold
                    // accepts.
                    DeletionSuccessCount = Android.App.Application.Context.GetSharedPreferences("DeletionSuccessCountStore", FileCreationMode.Private);
                    var globCountEditor = DeletionSuccessCount.Edit();
                    globCountEditor.PutString("DeletionSuccessCountSetting", "0");
                    globCountEditor.Apply();
                }

                return deletionSuccessCount;
            }
            set
            {
                deletionSuccessCount = value;
            }
        }

        #endregion Deletion Success Count


        static ISharedPreferences ratingGiven;
        protected static ISharedPreferences RatingGiven
        {
            get
            {
                if (ratingGiven == null)
                {
                    // Seeds RatingGivenSetting with no, the same as the IsRatingGiven getter's
                    // default.
                    RatingGiven = Android.App.Application.Context.GetSharedPreferences("RatingGivenStore", FileCreationMode.Private);
                    var ratingGivenEditor = RatingGiven.Edit();
                    ratingGivenEditor.PutString("RatingGivenSetting", "no");
                    ratingGivenEditor.Apply();
                }

                return ratingGiven;
            }
            set
            {
                ratingGiven = value;
            }
        }

        static ISharedPreferences isFirstTime;
        protected static ISharedPreferences IsFirstTime
        {
            get
            {
                if (isFirstTime == null)
                {
                    // Seeds IsFirstTimeSetting with yes, the same default the FirstLaunch getter
                    // uses.
                    IsFirstTime = Android.App.Application.Context.GetSharedPreferences("IsFirstTimeStore", FileCreationMode.Private);
                    var firstTimeEditor = IsFirstTime.Edit();
                    firstTimeEditor.PutString("IsFirstTimeSetting", "yes");
                    firstTimeEditor.Apply();
                }

                return isFirstTime;
            }
            set
            {
                isFirstTime = value;
            }
        }



    }
}

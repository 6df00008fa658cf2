namespace DCAndroidPort.Utilities
{
    internal static class StaticDataStore
    {
        /// <summary>
        /// Document-tree roots (the part of a tree's document id before the colon) that the
        /// Downloads provider gives for the Downloads folder, such as "downloads" or
        /// "raw:/storage/emulated/0/Download".
        /// </summary>
        public static readonly List<string> CommonInternalFolders = new List<string>() { "downloads", "raw", "msf", "msd" };
    }
}

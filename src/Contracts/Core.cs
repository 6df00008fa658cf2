/*
 * Declares small internal contracts: single-method hooks for registering controls and events,
 * setting up core data and reporting click and scan events, plus a storage service for
 * DuplicateItemModel records with bool-returning add and remove calls and asynchronous loading and
 * migration.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DCAndroid.Data.Models;


namespace DCAndroidPort.Contracts
{
    internal interface IClickEventTrack
    {
        /// <summary>
        /// content defaults to null, so a caller may submit an event without passing any text.
        /// </summary>
        void SubmitEvent(string content = null);
    }

    internal interface IControlEventsRegister
    {
        void RegisterEvents();
    }

    internal interface IControlsRegister
    {
        void RegisterControls();
    }

    internal interface ICoreData
    {
        void InitializeCoreData();
    }

    internal interface IFileStorageContextService
    {
        bool AddFiles(IEnumerable<DuplicateItemModel> fileContentModels);
        Task<List<DuplicateItemModel>> GetFileContentModels();
        Task MigrateDatabaseAsync();
        bool CleanFileContents();
        bool RemoveFileContents(string filePath);
        bool RemoveFileContentsBulk(IEnumerable<DuplicateItemModel> fileContentModels);
    }

    internal interface IScanEventTrack
    {
        void SendScanSummary(Dictionary<string, string> scandata);
    }
}

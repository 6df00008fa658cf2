using System.Collections.Generic;
using System.Linq;
using DCAndroid.Data.Models;
using DCAndroidPort.Contracts;
using DCAndroidPort.ContractImplementations;

namespace DCAndroidPort.Services;

/// <summary>
/// Groups candidate duplicates by NSHash, the lowercase name followed by the size that the
/// name-and-size scan stores, after removing repeats with FileContentModelComparer. Groups of
/// one are dropped.
/// </summary>
internal class DuplicatesGroupingBySameNameAndSizeService : IDuplicatesGroupingService<string>
{
    public IEnumerable<IGrouping<string, DuplicateItemModel>> GetGroups(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        return fileContentModels.Distinct(new FileContentModelComparer()).GroupBy(x => x.NSHash)
            .Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<string, DuplicateItemModel>> GetSortedGroupsByCreatedDateNewFirst(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        // Sorting first decides which repeat Distinct keeps and the order GroupBy keeps for both
        // the groups and their members.
        return fileContentModels.OrderByDescending(x => x.CreatedDateStamp)
            .Distinct(new FileContentModelComparer()).GroupBy(x => x.NSHash).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<string, DuplicateItemModel>> GetSortedGroupsByCreatedDateOldFirst(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        return fileContentModels.OrderBy(x => x.CreatedDateStamp).Distinct(new FileContentModelComparer())
            .GroupBy(x => x.NSHash).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<string, DuplicateItemModel>> GetSortedGroupsByName(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        return fileContentModels.OrderBy(x => x.Name).Distinct(new FileContentModelComparer())
            .GroupBy(x => x.NSHash).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<string, DuplicateItemModel>> GetSortedGroupsByNameDescending(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        return fileContentModels.OrderByDescending(x => x.Name).Distinct(new FileContentModelComparer())
            .GroupBy(x => x.NSHash).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<string, DuplicateItemModel>> GetSortedGroupsByNameLength(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        return fileContentModels.OrderBy(x => x.Name.Length).Distinct(new FileContentModelComparer())
            .GroupBy(x => x.NSHash).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<string, DuplicateItemModel>> GetSortedGroupsByNameLengthDescending(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        return fileContentModels.OrderByDescending(x => x.Name.Length).Distinct(new FileContentModelComparer())
            .GroupBy(x => x.NSHash).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<string, DuplicateItemModel>> GetSortedGroupsByPath(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        // Orders by path length, as the size service does.
        return fileContentModels.OrderBy(x => x.Path.Length).Distinct(new FileContentModelComparer())
            .GroupBy(x => x.NSHash).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<string, DuplicateItemModel>> GetSortedGroupsByPathDescending(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        return fileContentModels.OrderByDescending(x => x.Path.Length).Distinct(new FileContentModelComparer())
            .GroupBy(x => x.NSHash).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<string, DuplicateItemModel>> GetSortedGroupsBySize(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        // The key includes the size, so this only orders the groups.
        return fileContentModels.OrderBy(x => x.Size).Distinct(new FileContentModelComparer())
            .GroupBy(x => x.NSHash).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<string, DuplicateItemModel>> GetSortedGroupsBySizeDescending(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        return fileContentModels.OrderByDescending(x => x.Size).Distinct(new FileContentModelComparer())
            .GroupBy(x => x.NSHash).Where(g => g.Count() > 1);
    }

    public DuplicatesGroupingBySameNameAndSizeService()
    {
    }
}

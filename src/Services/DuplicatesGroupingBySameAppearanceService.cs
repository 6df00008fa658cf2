using System.Collections.Generic;
using System.Linq;
using DCAndroid.Data.Models;
using DCAndroidPort.Contracts;
using DCAndroidPort.ContractImplementations;

namespace DCAndroidPort.Services;

/// <summary>
/// Groups similar-looking images by the SimHash the image scan gives each group it finds, after
/// removing repeats with FileContentModelComparer. Groups of one are dropped.
/// </summary>
internal class DuplicatesGroupingBySameAppearanceService : IDuplicatesGroupingService<long>
{
    public IEnumerable<IGrouping<long, DuplicateItemModel>> GetGroups(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        // The image scan stores images that matched nothing under their own SimHash, so those
        // come out here as groups of one and are filtered.
        return fileContentModels.Distinct(new FileContentModelComparer()).GroupBy(x => x.SimHash)
            .Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<long, DuplicateItemModel>> GetSortedGroupsByCreatedDateNewFirst(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        // Sorting first decides which repeat Distinct keeps and the order GroupBy keeps for both
        // the groups and their members.
        return fileContentModels.OrderByDescending(x => x.CreatedDateStamp)
            .Distinct(new FileContentModelComparer()).GroupBy(x => x.SimHash).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<long, DuplicateItemModel>> GetSortedGroupsByCreatedDateOldFirst(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        return fileContentModels.OrderBy(x => x.CreatedDateStamp).Distinct(new FileContentModelComparer())
            .GroupBy(x => x.SimHash).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<long, DuplicateItemModel>> GetSortedGroupsByName(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        return fileContentModels.OrderBy(x => x.Name).Distinct(new FileContentModelComparer())
            .GroupBy(x => x.SimHash).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<long, DuplicateItemModel>> GetSortedGroupsByNameDescending(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        return fileContentModels.OrderByDescending(x => x.Name).Distinct(new FileContentModelComparer())
            .GroupBy(x => x.SimHash).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<long, DuplicateItemModel>> GetSortedGroupsByNameLength(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        return fileContentModels.OrderBy(x => x.Name.Length).Distinct(new FileContentModelComparer())
            .GroupBy(x => x.SimHash).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<long, DuplicateItemModel>> GetSortedGroupsByNameLengthDescending(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        return fileContentModels.OrderByDescending(x => x.Name.Length).Distinct(new FileContentModelComparer())
            .GroupBy(x => x.SimHash).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<long, DuplicateItemModel>> GetSortedGroupsByPath(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        // Orders by path length, as the size service does.
        return fileContentModels.OrderBy(x => x.Path.Length).Distinct(new FileContentModelComparer())
            .GroupBy(x => x.SimHash).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<long, DuplicateItemModel>> GetSortedGroupsByPathDescending(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        return fileContentModels.OrderByDescending(x => x.Path.Length).Distinct(new FileContentModelComparer())
            .GroupBy(x => x.SimHash).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<long, DuplicateItemModel>> GetSortedGroupsBySize(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        // Similar images can differ in size, so this orders both the groups and the members
        // within each group.
        return fileContentModels.OrderBy(x => x.Size).Distinct(new FileContentModelComparer())
            .GroupBy(x => x.SimHash).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<long, DuplicateItemModel>> GetSortedGroupsBySizeDescending(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        return fileContentModels.OrderByDescending(x => x.Size).Distinct(new FileContentModelComparer())
            .GroupBy(x => x.SimHash).Where(g => g.Count() > 1);
    }

    public DuplicatesGroupingBySameAppearanceService()
    {
    }
}

using System.Collections.Generic;
using System.Linq;
using DCAndroid.Data.Models;
using DCAndroidPort.Contracts;
using DCAndroidPort.ContractImplementations;

namespace DCAndroidPort.Services;

/// <summary>
/// Groups candidate duplicates by content hash after removing repeats with
/// FileContentModelComparer. A hash that only one file has is not a set, so groups of one are
/// dropped.
/// </summary>
internal class DuplicatesGroupingBySameContentService : IDuplicatesGroupingService<long>
{
    public IEnumerable<IGrouping<long, DuplicateItemModel>> GetGroups(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        // The scanner stores both files of every same-size pair, including pairs whose hashes
        // differ, so most single-file groups come from those.
        return fileContentModels.Distinct(new FileContentModelComparer()).GroupBy(x => x.Hash)
            .Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<long, DuplicateItemModel>> GetSortedGroupsByCreatedDateNewFirst(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        // Sorting first decides which repeat Distinct keeps and the order GroupBy keeps for both
        // the groups and their members.
        return fileContentModels.OrderByDescending(x => x.CreatedDateStamp)
            .Distinct(new FileContentModelComparer()).GroupBy(x => x.Hash).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<long, DuplicateItemModel>> GetSortedGroupsByCreatedDateOldFirst(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        return fileContentModels.OrderBy(x => x.CreatedDateStamp).Distinct(new FileContentModelComparer())
            .GroupBy(x => x.Hash).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<long, DuplicateItemModel>> GetSortedGroupsByName(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        return fileContentModels.OrderBy(x => x.Name).Distinct(new FileContentModelComparer())
            .GroupBy(x => x.Hash).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<long, DuplicateItemModel>> GetSortedGroupsByNameDescending(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        return fileContentModels.OrderByDescending(x => x.Name).Distinct(new FileContentModelComparer())
            .GroupBy(x => x.Hash).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<long, DuplicateItemModel>> GetSortedGroupsByNameLength(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        return fileContentModels.OrderBy(x => x.Name.Length).Distinct(new FileContentModelComparer())
            .GroupBy(x => x.Hash).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<long, DuplicateItemModel>> GetSortedGroupsByNameLengthDescending(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        return fileContentModels.OrderByDescending(x => x.Name.Length).Distinct(new FileContentModelComparer())
            .GroupBy(x => x.Hash).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<long, DuplicateItemModel>> GetSortedGroupsByPath(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        // Orders by path length, as the size service does.
        return fileContentModels.OrderBy(x => x.Path.Length).Distinct(new FileContentModelComparer())
            .GroupBy(x => x.Hash).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<long, DuplicateItemModel>> GetSortedGroupsByPathDescending(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        return fileContentModels.OrderByDescending(x => x.Path.Length).Distinct(new FileContentModelComparer())
            .GroupBy(x => x.Hash).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<long, DuplicateItemModel>> GetSortedGroupsBySize(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        // Equal hashes come from files the scan found to be the same size, so this only orders
        // the groups.
        return fileContentModels.OrderBy(x => x.Size).Distinct(new FileContentModelComparer())
            .GroupBy(x => x.Hash).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<long, DuplicateItemModel>> GetSortedGroupsBySizeDescending(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        return fileContentModels.OrderByDescending(x => x.Size).Distinct(new FileContentModelComparer())
            .GroupBy(x => x.Hash).Where(g => g.Count() > 1);
    }

    public DuplicatesGroupingBySameContentService()
    {
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using DCAndroid.Data.Models;
using DCAndroidPort.Contracts;
using DCAndroidPort.ContractImplementations;

namespace DCAndroidPort.Services;

/// <summary>
/// Groups candidate duplicates by the key an algorithm gives each item (content hash, SimHash,
/// lowercase name, or name-and-size hash) after removing repeats with FileContentModelComparer,
/// as the size service does. A key only one file has is not a set, so groups of one are dropped.
/// </summary>
internal class DuplicatesGroupingByKeyService<T> : IDuplicatesGroupingService<T>
{
    private readonly Func<DuplicateItemModel, T> key;

    public DuplicatesGroupingByKeyService(Func<DuplicateItemModel, T> key)
    {
        this.key = key;
    }

    /// <summary>
    /// Sorting first decides which repeat Distinct keeps and the order GroupBy keeps for both the
    /// groups and their members.
    /// </summary>
    private IEnumerable<IGrouping<T, DuplicateItemModel>> Group(IEnumerable<DuplicateItemModel> sortedModels)
    {
        return sortedModels.Distinct(new FileContentModelComparer()).GroupBy(key).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<T, DuplicateItemModel>> GetGroups(IEnumerable<DuplicateItemModel> fileContentModels)
        => Group(fileContentModels);

    public IEnumerable<IGrouping<T, DuplicateItemModel>> GetSortedGroupsByCreatedDateNewFirst(IEnumerable<DuplicateItemModel> fileContentModels)
        => Group(fileContentModels.OrderByDescending(x => x.CreatedDateStamp));

    public IEnumerable<IGrouping<T, DuplicateItemModel>> GetSortedGroupsByCreatedDateOldFirst(IEnumerable<DuplicateItemModel> fileContentModels)
        => Group(fileContentModels.OrderBy(x => x.CreatedDateStamp));

    public IEnumerable<IGrouping<T, DuplicateItemModel>> GetSortedGroupsByName(IEnumerable<DuplicateItemModel> fileContentModels)
        => Group(fileContentModels.OrderBy(x => x.Name));

    public IEnumerable<IGrouping<T, DuplicateItemModel>> GetSortedGroupsByNameDescending(IEnumerable<DuplicateItemModel> fileContentModels)
        => Group(fileContentModels.OrderByDescending(x => x.Name));

    public IEnumerable<IGrouping<T, DuplicateItemModel>> GetSortedGroupsByNameLength(IEnumerable<DuplicateItemModel> fileContentModels)
        => Group(fileContentModels.OrderBy(x => x.Name.Length));

    public IEnumerable<IGrouping<T, DuplicateItemModel>> GetSortedGroupsByNameLengthDescending(IEnumerable<DuplicateItemModel> fileContentModels)
        => Group(fileContentModels.OrderByDescending(x => x.Name.Length));

    /// <summary>
    /// Orders by path length, as the size service does.
    /// </summary>
    public IEnumerable<IGrouping<T, DuplicateItemModel>> GetSortedGroupsByPath(IEnumerable<DuplicateItemModel> fileContentModels)
        => Group(fileContentModels.OrderBy(x => x.Path.Length));

    public IEnumerable<IGrouping<T, DuplicateItemModel>> GetSortedGroupsByPathDescending(IEnumerable<DuplicateItemModel> fileContentModels)
        => Group(fileContentModels.OrderByDescending(x => x.Path.Length));

    public IEnumerable<IGrouping<T, DuplicateItemModel>> GetSortedGroupsBySize(IEnumerable<DuplicateItemModel> fileContentModels)
        => Group(fileContentModels.OrderBy(x => x.Size));

    public IEnumerable<IGrouping<T, DuplicateItemModel>> GetSortedGroupsBySizeDescending(IEnumerable<DuplicateItemModel> fileContentModels)
        => Group(fileContentModels.OrderByDescending(x => x.Size));
}

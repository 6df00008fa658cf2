/*
 * Finds groups of duplicate candidates by file size. Each public method takes the same pipeline:
 * optionally sort the input, drop items that FileContentModelComparer treats as equal, group what
 * remains by Size, and keep only sizes shared by two or more items. The pipelines are deferred
 * LINQ queries, so the input is read and the work is redone every time a caller enumerates the
 * result. Because GroupBy keeps groups in the order their keys first appear and items in input
 * order, the chosen sort sets both the order of the groups and the order within each group.
 */
using System.Collections.Generic;
using System.Linq;
using DCAndroid.Data.Models;
using DCAndroidPort.Contracts;
using DCAndroidPort.ContractImplementations;

namespace DCAndroidPort.Services;

/// <summary>
/// The generic argument long is the grouping key, which here is the item's Size value.
/// </summary>
internal class DuplicatesGroupingBySameSizeService : IDuplicatesGroupingService<long>
{
    /// <summary>
    /// Unsorted variant: groups and their members follow the caller's input order.
    /// </summary>
    public IEnumerable<IGrouping<long, DuplicateItemModel>> GetGroups(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        // Example: three distinct items with sizes 100, 100 and 200 give one group with key 100
        // holding two items; the 200 group has one item and is filtered out.
        return fileContentModels.Distinct(new FileContentModelComparer()).GroupBy(x => x.Size)
            .Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<long, DuplicateItemModel>> GetSortedGroupsByCreatedDateNewFirst(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        // Sorting runs before Distinct, and Distinct keeps the first item of each equal set it
        // meets, so the sort also decides which of several comparer-equal items survives.
        return fileContentModels.OrderByDescending(x => x.CreatedDateStamp)
            .Distinct(new FileContentModelComparer()).GroupBy(x => x.Size).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<long, DuplicateItemModel>> GetSortedGroupsByCreatedDateOldFirst(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        return fileContentModels.OrderBy(x => x.CreatedDateStamp).Distinct(new FileContentModelComparer())
            .GroupBy(x => x.Size).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<long, DuplicateItemModel>> GetSortedGroupsByName(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        return fileContentModels.OrderBy(x => x.Name).Distinct(new FileContentModelComparer()).GroupBy(x => x.Size)
            .Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<long, DuplicateItemModel>> GetSortedGroupsByNameDescending(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        return fileContentModels.OrderByDescending(x => x.Name).Distinct(new FileContentModelComparer())
            .GroupBy(x => x.Size).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<long, DuplicateItemModel>> GetSortedGroupsByNameLength(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        return fileContentModels.OrderBy(x => x.Name.Length).Distinct(new FileContentModelComparer())
            .GroupBy(x => x.Size).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<long, DuplicateItemModel>> GetSortedGroupsByNameLengthDescending(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        return fileContentModels.OrderByDescending(x => x.Name.Length).Distinct(new FileContentModelComparer())
            .GroupBy(x => x.Size).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<long, DuplicateItemModel>> GetSortedGroupsByPath(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        // Orders by the character count of Path, not by its text, so paths of equal length keep
        // their input order.
        return fileContentModels.OrderBy(x => x.Path.Length).Distinct(new FileContentModelComparer())
            .GroupBy(x => x.Size).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<long, DuplicateItemModel>> GetSortedGroupsByPathDescending(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        return fileContentModels.OrderByDescending(x => x.Path.Length).Distinct(new FileContentModelComparer())
            .GroupBy(x => x.Size).Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<long, DuplicateItemModel>> GetSortedGroupsBySize(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        return fileContentModels.OrderBy(x => x.Size).Distinct(new FileContentModelComparer()).GroupBy(x => x.Size)
            .Where(g => g.Count() > 1);
    }

    public IEnumerable<IGrouping<long, DuplicateItemModel>> GetSortedGroupsBySizeDescending(
        IEnumerable<DuplicateItemModel> fileContentModels)
    {
        return fileContentModels.OrderByDescending(x => x.Size).Distinct(new FileContentModelComparer())
            .GroupBy(x => x.Size).Where(g => g.Count() > 1);
    }

    public DuplicatesGroupingBySameSizeService()
    {
    }
}

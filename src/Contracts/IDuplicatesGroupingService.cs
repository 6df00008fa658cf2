/*
 * Contract for grouping DuplicateItemModel records under a key of type T. It has one unsorted
 * grouping method and paired ascending and descending orderings by name, name length, size, path
 * and creation date.
 */
using DCAndroid.Data.Models;

namespace DCAndroidPort.Contracts
{
    /// <summary>
    /// T is the group key type; each result is a sequence of IGrouping values, so a caller reads
    /// g.Key and enumerates that group's items.
    /// </summary>
    internal interface IDuplicatesGroupingService<T>
    {
        IEnumerable<IGrouping<T, DuplicateItemModel>> GetGroups(IEnumerable<DuplicateItemModel> DuplicateItemModels);
        IEnumerable<IGrouping<T, DuplicateItemModel>> GetSortedGroupsByName(IEnumerable<DuplicateItemModel> DuplicateItemModels);
        IEnumerable<IGrouping<T, DuplicateItemModel>> GetSortedGroupsByNameDescending(IEnumerable<DuplicateItemModel> DuplicateItemModels);
        IEnumerable<IGrouping<T, DuplicateItemModel>> GetSortedGroupsByNameLength(IEnumerable<DuplicateItemModel> DuplicateItemModels);
        IEnumerable<IGrouping<T, DuplicateItemModel>> GetSortedGroupsByNameLengthDescending(IEnumerable<DuplicateItemModel> DuplicateItemModels);
        IEnumerable<IGrouping<T, DuplicateItemModel>> GetSortedGroupsBySize(IEnumerable<DuplicateItemModel> DuplicateItemModels);
        IEnumerable<IGrouping<T, DuplicateItemModel>> GetSortedGroupsBySizeDescending(IEnumerable<DuplicateItemModel> DuplicateItemModels);
        IEnumerable<IGrouping<T, DuplicateItemModel>> GetSortedGroupsByPath(IEnumerable<DuplicateItemModel> DuplicateItemModels);
        IEnumerable<IGrouping<T, DuplicateItemModel>> GetSortedGroupsByPathDescending(IEnumerable<DuplicateItemModel> DuplicateItemModels);
        IEnumerable<IGrouping<T, DuplicateItemModel>> GetSortedGroupsByCreatedDateOldFirst(IEnumerable<DuplicateItemModel> DuplicateItemModels);
        IEnumerable<IGrouping<T, DuplicateItemModel>> GetSortedGroupsByCreatedDateNewFirst(IEnumerable<DuplicateItemModel> DuplicateItemModels);
    }
}

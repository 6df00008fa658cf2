/*
 * Sort direction; None is zero, so a default-initialized value means no sorting.
 */
namespace DCAndroidPort.Models
{
    public enum SortByType
    {
        None = 0,
        Ascending = 1,
        Descending = 2,
    }
}

/*
 * Sort field; None is zero, so a default-initialized value selects no field.
 */
namespace DCAndroidPort.Models
{
    public enum SortFieldType
    {
        None = 0,
        Size = 1,
        NameLength = 2,
        NameAlphabetical = 3,
        Path = 4,
        DateCreated = 5,
    }
}

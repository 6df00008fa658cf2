using System.ComponentModel.DataAnnotations;

namespace DCAndroid.Data.Models
{
    /// <summary>
    /// One file found by a scan, stored in the DuplicateItemModels table. The scan fills Hash,
    /// NSHash or SimHash depending on the algorithm; the result list also uses this model for
    /// its group separator rows.
    /// </summary>
    public class DuplicateItemModel
    {
        [Key]
        public int ID { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public long Size { get; set; }
        public string CreatedDate { get; set; }
        public DateTimeOffset CreatedDateStamp { get; set; }
        public long Hash { get; set; }
        public string NSHash { get; set; }
        public long SimHash { get; set; }
        public bool IsGroupSeperatorItem { get; set; }
        public bool IsMainFile { get; set; }
        public bool CheckedState { get; set; }
    }
}

/*
 * Selectable list entry with an id, a title and an IsSelected flag.
 */
namespace DCAndroidPort.Models
{
    class SelectFilterModel
    {
        public int Id 	{ get; set; }		
        public string Title { get; set; }
        public bool IsSelected { get; set; }
    }
}

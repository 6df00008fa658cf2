/*
 * Property bag for a list option: an id, a title and two int image fields.
 */
namespace DCAndroidPort.Models
{
	class AboutOptionsModel
	{
		public int Id { get; set; }
		public string Title { get; set; }
        public int MainImage { get; set; }
		public int ArrowImage { get; set; }
    }
}

/*
 * Public property bag for an option: an id, two int image fields and a title.
 */
namespace DCAndroidPort.Models
{
    public class HomeOptionsModel
    {
        public int Id { get; set; }
		public int MainImage { get; set; }
		public int ScanImage { get; set; }
		public string OptionTitle { get; set; }
	}
}

/*
 * Property bag for a settings option: an id, a title and two int image fields.
 */
namespace DCAndroidPort.Models
{
	class SettingsOptionsModel
	{
        public int Id { get; set; }
        public string OptionTitle { get; set; }
        public int MainImage { get; set; }
		public int SettingImage { get; set; }
	}

}

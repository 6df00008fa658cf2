/*
 * Property bag holding an id, a title and an int check-icon image value.
 */
namespace DCAndroidPort.Models
{
	class BenefitsModel
	{
		public int Id { get; set; }
		public string Title { get; set; }
		public int CheckIconImage { get; set; }
    }
}

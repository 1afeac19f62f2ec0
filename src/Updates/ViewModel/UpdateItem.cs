/*
 * Plain settable data holder for one update's name, versions and description.
 */
namespace Tobii.EyeX.Interaction.Tray.Updates.ViewModel
{
	public class UpdateItem
	{
		public string Name { get; set; }
		public string OldVersion { get; set; }
		public string NewVersion { get; set; }
		public string Description { get; set; }
	}
}

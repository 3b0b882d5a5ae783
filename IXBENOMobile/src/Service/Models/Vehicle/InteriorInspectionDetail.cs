/*
 * One interior inspection item with its type, state and free-text comments.
 */
namespace IXBENO.Mobile.Service.Models.Vehicle
{
	public class InteriorInspectionDetail
	{
		public string Type { get; set; }

		public string State { get; set; }

		public string Comments { get; set; }

		public InteriorInspectionDetail()
		{
		}
	}
}

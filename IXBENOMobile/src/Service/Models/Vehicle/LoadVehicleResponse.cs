/*
 * Wraps the single vehicle returned when one vehicle is loaded.
 */
namespace IXBENO.Mobile.Service.Models.Vehicle
{
	public class LoadVehicleResponse
	{
		public Vehicle Vehicle { get; set; }

		public LoadVehicleResponse()
		{
		}
	}
}

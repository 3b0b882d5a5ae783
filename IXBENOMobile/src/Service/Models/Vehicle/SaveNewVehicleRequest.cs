/*
 * Carries a complete vehicle object to be saved as a new vehicle.
 */
namespace IXBENO.Mobile.Service.Models.Vehicle
{
	public class SaveNewVehicleRequest
	{
		public Vehicle Vehicle { get; set; }

		public SaveNewVehicleRequest()
		{
		}
	}
}

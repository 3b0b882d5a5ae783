/*
 * Saves vehicle details for the vehicle given by its live inventory id.
 */
namespace IXBENO.Mobile.Service.Models.Vehicle
{
	public class SaveVehicleDetailsRequest
	{
		public long LiveInventoryId { get; set; }

		public VehicleDetails Details { get; set; }

		public SaveVehicleDetailsRequest()
		{
		}
	}
}

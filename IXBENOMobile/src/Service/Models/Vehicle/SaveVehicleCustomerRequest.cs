/*
 * Saves customer details for the vehicle given by its live inventory id.
 */
namespace IXBENO.Mobile.Service.Models.Vehicle
{
	public class SaveVehicleCustomerRequest
	{
		public long LiveInventoryId { get; set; }

		public Customer Customer { get; set; }

		public SaveVehicleCustomerRequest()
		{
		}
	}
}

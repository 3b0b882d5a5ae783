/*
 * Returns the VehiclePhoto record that describes the uploaded photo.
 */
namespace IXBENO.Mobile.Service.Models.Vehicle
{
	public class SaveVehiclePhotoResponse
	{
		public VehiclePhoto Uploaded { get; set; }

		public SaveVehiclePhotoResponse()
		{
		}
	}
}

/*
 * Photo record that links a tag type and name to its stored photo id and URL.
 */
namespace IXBENO.Mobile.Service.Models.Vehicle
{
	public class VehiclePhoto
	{
		#region vehicle photo tags 

        public string Type { get; set; }

        public string Name { get; set; }

        public long IXBENOVehiclePhotoId { get; set; }

        public string PhotoUrl { get; set; }

	    #endregion
    }
}

/*
 * Uploads one whole photo in a single request, its bytes in PhotoStream, with a tag name and file
 * extension, for one vehicle.
 */
using System.Collections.Generic;

namespace IXBENO.Mobile.Service.Models.Vehicle
{
	public class SaveVehiclePhotoRequest
	{
		public long LiveInventoryId { get; set; }

        public string FileExtension { get; set; }

        public List<byte> PhotoStream { get; set; }

        public string TagName { get; set; }

		public SaveVehiclePhotoRequest()
		{
		}
	}
}

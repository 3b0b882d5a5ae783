/*
 * Sends a vehicle's disclosure answers, as DisclosureQuestion objects, for the vehicle with this
 * live inventory id.
 */
using System.Collections.Generic;

namespace IXBENO.Mobile.Service.Models.Vehicle
{
	public class SaveVehicleDisclosuresRequest
	{
		public long LiveInventoryId { get; set; }

        public List<DisclosureQuestion> Disclosures { get; set; }
		
		public SaveVehicleDisclosuresRequest()
		{
		}
	}
}

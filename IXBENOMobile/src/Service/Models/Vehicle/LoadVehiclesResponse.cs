/*
 * Wraps the list of vehicles returned for a multi-vehicle load.
 */
using System.Collections.Generic;

namespace IXBENO.Mobile.Service.Models.Vehicle
{
	public class LoadVehiclesResponse
	{
		public List<Vehicle> Vehicles { get; set; }

	    public LoadVehiclesResponse()
		{
		}
	}
}

/*
 * Request for the vehicle list; it carries a single boolean flag.
 */
namespace IXBENO.Mobile.Service.Models.Vehicle
{
	public class LoadVehiclesRequest
	{
		public bool RequiredProperty { get; set; }

		public LoadVehiclesRequest()
		{
		}
	}
}

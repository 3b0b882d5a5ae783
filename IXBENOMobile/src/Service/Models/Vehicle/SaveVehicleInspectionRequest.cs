/*
 * Sends one vehicle's interior, exterior and mechanical inspection results together, matching the
 * three inspection lists that a Vehicle carries.
 */
using System.Collections.Generic;

namespace IXBENO.Mobile.Service.Models.Vehicle
{
	public class SaveVehicleInspectionRequest
	{
		public long LiveInventoryId { get; set; }

		public List<InteriorInspectionDetail> InteriorInspection { get; set; }

		public List<ExteriorInspectionSection> ExteriorInspection { get; set; }

		public List<MechanicalInspectionDetail> MechanicalInspection { get; set; }

		public SaveVehicleInspectionRequest()
		{
		}
	}
}

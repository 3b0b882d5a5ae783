/*
 * Photo categories, numbered 0 to 4 in declaration order.
 */
namespace IXBENO.Mobile.Service.Models.Vehicle
{
	public enum MobileVehiclePhotoType
	{
		Unknown,

		Required,

		Optional,

		VisualInspection,

		AllAdditional
	}
}

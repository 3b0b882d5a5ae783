/*
 * Environment, font and resource-lock category enums. The disk cache files take a
 * ResourceLockCategory when they are created.
 */
namespace IXBENO.Mobile
{
	public enum IXBENOEnvironment
	{
		/// <summary>
		/// Unknown is 0, the default value.
		/// </summary>
		Unknown,
		LocalDev = 1,
		QA = 2,
		Production = 3,
	}


	public enum Font
	{
		System,
		TitilliumBold,
		TitilliumRegular,
		TitilliumSemiBold
	}

	public enum ResourceLockCategory
	{
		Misc,
		VehicleListCache,
		DecodeVehicleData,
		DecodeTransmissionData,
		DecodeEquipmentData,
		VehicleEditCache,
		Image,
		CachedAppraisalLookups,
		VehiclePushQueue,
		ErrorCache,
		CachedValidTesters,
		LoginResponse,
		SavedSettings,
		CompressedJpeg
	}
}

/*
 * Enums for auction group, service record coverage, rust proofing type and service record source;
 * the three coverage enums share None, Some, All.
 */
namespace IXBENO.Mobile.Service.Models.Vehicle
{
	public enum MobileAuctionGroup
	{
		GlobalAuction = 0,
		MyBuyGroup = 1
	}

	public enum MobileServiceRecordsMajor
	{
		None,
		Some,
		All
	}

	public enum MobileServiceRecordsMinor
	{
		None,
		Some,
		All
	}

	public enum MobileServiceRecordsOilChanges
	{
		None,
		Some,
		All
	}

	public enum MobileRustProofedType
	{
		Electronic,
		Spray,
		Unknown
	}

	public enum MobileServiceRecordType
	{
		Dealership,
		Third_Party,
		Mix
	}
}

/*
 * Fixed numeric codes for vehicle inventory, sale, active, appraisal and VIN states, grouped in
 * two static classes.
 */
namespace IXBENO.Mobile.Service.Models.Vehicle
{
	public static class MobileDispositionCodes
	{
		public enum MobileInventoryStatus
		{
			Nonset = 0,
			InProgress = 20004
		}

		public enum MobileSoldCode
		{
			Dealer = 30001,
			Individual = 30002,
			Wholesaler = 30003,
			Auction = 30004
		}

		public enum MobileActiveCode
		{
			Wholesale = 10001,
			Lot = 10002,
			Transfer = 10003,
			LiveNet = 10004,
			Holding = 10005,
			Sold = 10006,
			Remove = 10007,
			ConditionalSold = 10008,
			Solded = 10009
		}

		public enum MobileAppraisalStatus
		{
			Nonset = 0,
			Successful = 20001,
			LostDeal = 20002,
			Open = 20003,
			InProgress = 20004
		}

		public enum MobileAppraisalSubStatus_Successful
		{
			Won = 2000102,
			Working = 2000103,
			Lost = 2000104,
			InInventory = 2000105
		}

		public enum MobileAppraisalCode
		{
			Won = 20001,
			Lost = 20002,
			Open = 20003
		}

		/// <summary>
		/// Apart from Nonset, each code's first digit matches one of these values: 1 for active
		/// codes, 2 for appraisal and inventory, 3 for sold. Won 2000102 extends Successful 20001
		/// with two more digits.
		/// </summary>
		public enum MobileVinStatus
		{
			Active = 10000,
			Appraisal = 20000,
			Sold = 30000,
			Transferred = 40000
		}
	}

	/// <summary>
	/// Repeats three enums from MobileDispositionCodes with the same numbers. They are separate
	/// types, so moving a value between them needs a cast.
	/// </summary>
	public static class MobileVinStatuses
	{
		public enum MobileVinStatus
		{
			Active = 10000,
			Appraisal = 20000,
			Sold = 30000,
			Transferred = 40000
		}

		public enum MobileAppraisalStatus
		{
			Nonset = 0,
			Successful = 20001,
			LostDeal = 20002,
			Open = 20003,
			InProgress = 20004
		}

		public enum MobileAppraisalCode
		{
			Won = 20001,
			Lost = 20002,
			Open = 20003
		}
	}
}

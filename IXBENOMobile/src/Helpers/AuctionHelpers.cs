/*
 * Classifies a vehicle as auctioned, on auction, or held or booked, from its disposition code and
 * bid summary; a null vehicle or a missing bid summary makes each check false.
 */
using System;
using System.Linq;
using static IXBENO.Mobile.Service.Models.Vehicle.MobileDispositionCodes;
using IXBENO.Mobile.Service.Models.Vehicle;

namespace IXBENO.Mobile.Helpers
{
	public static class AuctionHelpers
	{
		public static bool HasAuctionedStatuses(Vehicle v)
		{
			// Matches the disposition code against the names of the MobileActiveCode values, using
			// an empty string when any link is null; failing that, an active auction still counts.
			return Utilities.ListOfEnumValues<MobileActiveCode>().Select((MobileActiveCode t) => t.ToString()).ToList().Contains((v?.Details?.StatusInfo?.DispositionCode ?? string.Empty)) ||
				   IsVehicleOnAuction(v);
		}

		public static bool IsVehicleOnAuction(Vehicle v) =>
			v?.BidSummaryData != null && (v.BidSummaryData.TimeRemainingInSeconds > 0 || v.BidSummaryData.TimeRemaining.ToLower().Contains("launching"));

		public static bool IsVehicleInHoldingPatternOrBooked(Vehicle v)
		{
			if (v?.BidSummaryData != null)
			{
				if (!v.BidSummaryData.IsBookingTimeExpired || v.BidSummaryData.IsBooked || v.BidSummaryData.IsBookedManually || v.BidSummaryData.IsDealDesk)
				{
					return true;
				}
			}
			return false;
		}
	}
}

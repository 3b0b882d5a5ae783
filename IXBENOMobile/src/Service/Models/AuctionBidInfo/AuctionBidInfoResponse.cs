/*
 * Returns a vehicle's bid summary, status and available actions together; AvailableActionsDto
 * holds one flag that tells whether the book auction action is offered.
 */
using IXBENO.Mobile.Service.Models.Vehicle;

namespace IXBENO.Mobile.Service.Models.AuctionBidInfo
{
    public class AuctionBidInfoResponse
    {
        public MobileAuctionBidSummaryDataDto BidSummaryData { get; set; }

        public MobileVehicleStatusInfo StatusInfo { get; set; }

        public AvailableActionsDto AvailableActions { get; set; }
    }

    public class AvailableActionsDto
    {
        public bool BookAuction { get; set; }
    }
}

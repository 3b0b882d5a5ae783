/*
 * Summary of a vehicle's auction state: booking flags with optional manual booking info, auction
 * status, time remaining as text and in seconds, the bid list, a deal desk flag and the high max
 * bid. MobileManualBookingInfoDto holds a booked amount and its target, both as strings.
 */
using System.Collections.Generic;

namespace IXBENO.Mobile.Service.Models.AuctionBidInfo
{
    public class MobileAuctionBidSummaryDataDto
    {
        public bool IsLiveNetAuction { get; set; }

        public bool IsMyBuyGroup { get; set; }

        public bool IsBooked { get; set; }

        public bool IsBookedManually { get; set; }

        public MobileManualBookingInfoDto ManualBookingInfo { get; set; }

        public string AuctionStatus { get; set; }

        public string TimeRemaining { get; set; }

        public long TimeRemainingInSeconds { get; set; }

        public bool IsBookingTimeExpired { get; set; }

        public List<MobileAuctionBidDto> Bids { get; set; }

        public bool IsDealDesk { get; set; }

        public MobileAuctionBidDto HighMaxBid { get; set; }
    }

    public class MobileManualBookingInfoDto
    {
        public string amount { get; set; }
        public string bookedTo { get; set; }
    }
}

/*
 * Request for launching an auction on a live inventory item, with start bid, holdback, length in
 * minutes, comments and an expected date. Its response carries status info plus public message and
 * success fields. A separate request identifies one vehicle by inventory ID and VIN.
 */
using System;

namespace IXBENO.Mobile.Service.Models.Vehicle
{
    public class MobileLaunchAuctionRequest
    {
        public long LiveInventoryId { get; set; }
        public string Comments{ get; set; }
        public DateTime ExpectedDate{ get; set; }
        public int StartBid { get; set; }
        public int Holdback { get; set; }
        public int AuctionLengthInMinutes { get; set; }
        public string TiresOverallCondition { get; set; }
        public string MobileAuctionGroup { get; set; }
    }

    public class MobileLaunchAuctionResponse
    {
        public MobileVehicleStatusInfo StatusInfo { get; set; }
        public string messageInfo;
        public bool success;
    }

    public class LoadVehicleRequest
    {
        public long LiveInventoryId { get; set; }
        public string VIN { get; set; }
    }
}

/*
 * Auction settings for a vehicle: tire condition text, length in minutes, comments, arrival date,
 * holdback and start bid as whole numbers, and the mobile auction group.
 */
using System;

namespace IXBENO.Mobile.Service.Models.Vehicle
{
    public class MobileAuctionDetails
    {
        public string TireConditionText { get; set; }
        
        public int AuctionLengthInMinutes { get; set; }
        
        public string Comments { get; set; }
        
        public DateTime ArrivalDate { get; set; }
        
        public int Holdback { get; set; }

        public int StartBid { get; set; }
        
        public string MobileAuctionGroup { get; set; }
    }
}

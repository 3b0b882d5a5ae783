/*
 * One bid as sent to the mobile side, with date, amount, user, status, type and source all held as
 * strings and acceptance held as a flag.
 */
using IXBENO.Mobile.Service.Models.Vehicle;

namespace IXBENO.Mobile.Service.Models.AuctionBidInfo
{
    public class MobileAuctionBidDto
    {
        public string bidDate { get; set; }

        public string bidAmount { get; set; }

        public string bidUser { get; set; }

        public string bidStatus { get; set; }

        public bool bidAccepted { get; set; }

        public string bidType { get; set; }

        public string bidSource { get; set; }
    }
}

/*
 * Request that selects, by live inventory id, the vehicle whose auction bid information is
 * returned.
 */
namespace IXBENO.Mobile.Service.Models.AuctionBidInfo
{
    public class AuctionBidInfoRequest
    {
        public long LiveInventoryId { get; set; }
    }
}

/*
 * Request that names, by live inventory id, the vehicle whose auction is to be booked.
 */
namespace IXBENO.Mobile.Service.Models.Auction
{
    public class BookAuctionRequest
    {
        public long LiveInventoryId { get; set; }
    }
}

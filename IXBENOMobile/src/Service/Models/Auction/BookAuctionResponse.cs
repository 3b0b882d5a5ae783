/*
 * Result of a booking request: a success flag and a response message.
 */
namespace IXBENO.Mobile.Service.Models.Auction
{
    public class BookAuctionResponse
    {
        public string Response { get; set; }

        public bool Success { get; set; }
    }
}

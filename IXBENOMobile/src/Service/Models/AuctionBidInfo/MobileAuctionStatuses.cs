/*
 * Auction states with fixed values from NotLaunched 0 to Complete 5.
 */
namespace IXBENO.Mobile.Service.Models.AuctionBidInfo
{
	public enum MobileAuctionStatuses
	{
		NotLaunched = 0,
		Open = 1,
		HaltedNoBids = 2,
		PausedNoBids = 3,
		PausedBidsAllowed = 4,
		Complete = 5
	}
}

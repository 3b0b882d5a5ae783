/*
 * Declares one Scan call that takes no arguments and returns nothing.
 */
namespace IXBENO.Mobile.Helpers
{
	public interface IBarcodeScanner
	{
		void Scan();
	}
}

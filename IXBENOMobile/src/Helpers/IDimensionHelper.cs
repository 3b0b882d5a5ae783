/*
 * Converts between pixels and dpi values and gives a label size.
 */
namespace IXBENO.Mobile.Helpers
{
	public interface IDimensionHelper
	{
		int GetDimensionInDpi(double pixels);
		int GetPixelsFromDpi(int dpi);
		double GetLabelSize();
	}
}

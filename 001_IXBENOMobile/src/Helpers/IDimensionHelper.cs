namespace IXBENO.Mobile.Helpers
{
	/// <summary>
	/// Converts between pixels and density-independent units on the device.
	/// </summary>
	public interface IDimensionHelper
	{
		int GetDimensionInDpi(int pixels);
		int GetPixelsFromDpi(int dpi);
		double GetLabelSize();
	}
}

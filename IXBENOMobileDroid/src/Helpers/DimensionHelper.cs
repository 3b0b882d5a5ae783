using Android.App;
using Android.Util;
using IXBENO.Mobile.Helpers;

namespace IXBENO.Mobile.Droid.Helpers
{
	/// <summary>
	/// Converts with the screen's density; the label size follows the user's font scale.
	/// </summary>
	public class DimensionHelper : IDimensionHelper
	{
		private const float LabelTextSizeSp = 14;

		private static DisplayMetrics Metrics
		{
			get { return Application.Context.Resources.DisplayMetrics; }
		}

		public int GetDimensionInDpi(double pixels)
		{
			return (int)(pixels / Metrics.Density);
		}

		public int GetPixelsFromDpi(int dpi)
		{
			return (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, dpi, Metrics);
		}

		public double GetLabelSize()
		{
			return TypedValue.ApplyDimension(ComplexUnitType.Sp, LabelTextSizeSp, Metrics) / Metrics.Density;
		}
	}
}

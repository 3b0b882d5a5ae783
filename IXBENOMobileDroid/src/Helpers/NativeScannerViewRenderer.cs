using Android.Content;
using IXBENO.Mobile.Droid.Helpers;
using IXBENO.Mobile.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(NativeScannerView), typeof(NativeScannerViewRenderer))]
namespace IXBENO.Mobile.Droid.Helpers
{
	/// <summary>
	/// Starts the barcode scan when the scanner view is shown; MainActivity hands the result back to the view.
	/// </summary>
	public class NativeScannerViewRenderer : ViewRenderer<NativeScannerView, Android.Views.View>
	{
		public NativeScannerViewRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<NativeScannerView> e)
		{
			base.OnElementChanged(e);

			if (e.NewElement != null)
			{
				((MainActivity)Context).ScanBarcode(e.NewElement);
			}
		}
	}
}

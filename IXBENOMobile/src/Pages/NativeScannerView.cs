/*
 * A view that fills its container and carries the latest scan result as a bindable property.
 * RaiseScanResult stores the result, then raises OnScanResult with it, so handlers that read
 * ScanResult get the same value they were passed.
 */
using IXBENO.Mobile.Helpers;
using Xamarin.Forms;

namespace IXBENO.Mobile.Pages
{
	public class NativeScannerView : ContentView
	{
		#region Constructor
		public NativeScannerView()
		{
			VerticalOptions = LayoutOptions.FillAndExpand;
			HorizontalOptions = LayoutOptions.FillAndExpand;
			NavigationPage.SetHasNavigationBar(this, false);
		}
		#endregion
		#region BindableProperties
		public static readonly BindableProperty ScanResultProperty = BindableProperty.Create("ScanResult", typeof(ScanResult), typeof(NativeScannerView));
		#endregion
		#region Events
		public delegate void ScanResultDelegate(ScanResult result);
		public event ScanResultDelegate OnScanResult;
		#endregion

		#region Methods
		/// <summary>
		/// The only place OnScanResult is raised; the null check skips the event when nothing is
		/// subscribed.
		/// </summary>
		public void RaiseScanResult(ScanResult result)
		{
			ScanResult = result;
			OnScanResult?.Invoke(ScanResult);
		}
		#endregion

		#region Properties
		public ScanResult ScanResult
		{
			get { return (ScanResult)GetValue(ScanResultProperty); }
			set { SetValue(ScanResultProperty, value); }
		}
		#endregion
	}
}

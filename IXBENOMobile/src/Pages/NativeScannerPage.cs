/*
 * Shows a full-screen NativeScannerView with a Cancel toolbar item that pops the modal stack. When
 * the view reports a scan, the page stores the result in its own bindable ScanResult and re-raises
 * it through its own OnScanResult event. Callers can therefore subscribe to the page instead of
 * the view.
 */
using Xamarin.Forms;
using Binding = Xamarin.Forms.Binding;

using IXBENO.Mobile.Helpers;

namespace IXBENO.Mobile.Pages
{
	public class NativeScannerPage : ContentPage
	{
		public readonly NativeScannerView Scanner;

		#region Constructor
		public NativeScannerPage()
		{
			Scanner = new NativeScannerView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				AutomationId = "nativeScannerView"
			};

			NavigationPage.SetHasNavigationBar(this, true);
			NavigationPage.SetHasBackButton(this, true);
			this.ToolbarItems.Add(new ToolbarItem
			{
				Text = "Cancel",
				Command = new Command(() => Navigation.PopModalAsync())
			});
			this.Title = "Scan VIN";
			// Binds the view's ScanResult to a "ScanResult" path on whatever binding context the
			// view inherits.
			Scanner.SetBinding(NativeScannerView.ScanResultProperty, new Binding("ScanResult"));
			Scanner.OnScanResult += result =>
			{
				ScanResult = result;
				// The property is set before the event fires, so handlers reading ScanResult see
				// the new value; with no subscribers only the property changes.
				OnScanResult?.Invoke(ScanResult);
			};

			var grid = new Grid
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			grid.Children.Add(Scanner);

			Content = grid;
		}
		#endregion
		#region BindableProperties
		public static readonly BindableProperty ScanResultProperty = BindableProperty.Create("ScanResult", typeof(ScanResult), typeof(NativeScannerPage));
		#endregion
		#region Events
		public delegate void ScanResultDelegate(ScanResult scanResult);
		public event ScanResultDelegate OnScanResult;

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

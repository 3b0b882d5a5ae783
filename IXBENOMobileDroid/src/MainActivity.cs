using IXBENO.Mobile.Helpers;
using IXBENO.Mobile.Droid.Helpers;
using XLabs.Ioc;
using XLabs.Platform.Device;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Xamarin.Forms.Platform.Android;
using IXBENO.Mobile.Pages;

namespace IXBENO.Mobile.Droid
{
	/// <summary>
	/// Declaring screen size and orientation changes stops the activity being recreated on
	/// rotation, so OnCreate is not rerun.
	/// </summary>
	[Activity(Label = "Alnoria Exchange", Icon = "@drawable/icon", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation,Theme="@style/MyTheme")]
	public class MainActivity : FormsApplicationActivity
	{
		private NativeScannerView _view;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			InitInjection ();
			// Injection providers are assigned before Forms.Init so they exist before the shared
			// app is loaded below.
			global::Xamarin.Forms.Forms.Init (this, bundle);
			Acr.UserDialogs.UserDialogs.Init (this);
			// The resolver is static and can be set only once per process, so an activity
			// recreated within the same process reuses the existing container.
			if (!resolverSet) {
				var container = new SimpleContainer ();

				container
				.Register<IDevice> (t => AndroidDevice.CurrentDevice)
				.Register<IDisplay> (t => t.Resolve<IDevice> ().Display);

				Resolver.SetResolver (container.GetResolver ());
				resolverSet = true;
			}

			LoadApplication (new IXBENOApp ());
		}
		private static bool resolverSet = false;

		void InitInjection(){
			Injection.IO = new IOProvider ();
			Injection.Encryption = new EncryptionProvider ();
			Injection.Utilities = new IXBENO.Mobile.Droid.Helpers.Utilities ();
			Injection.Dimension = new DimensionHelper ();
			Injection.Http = new HttpProvider ();
			Injection.ImageProvider = new ImageProvider ();
			Injection.DialogProvider = new DialogProvider ();
		}


		public void ScanBarcode(NativeScannerView view)
		{
			_view = view;
			Intent scanIntent = new Intent(this, typeof(ScannerActivity));
			StartActivityForResult(scanIntent,0);
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			// We are receiving the OnActivityResult callback for our scan intent
			// started with StartActivityForResult (with a req code of 0)
			// Make sure our req code is the one we're expecting
			// then make sure the result code is "ok" then make sure we received the
			// Intent data with the scanned information ... then get the info
			if (requestCode == 0)
			{
				if(resultCode == Result.Ok && data != null)
				{
					// The scan outcome goes to the view passed to the most recent ScanBarcode
					// call, so a second scan before the first returns redirects the result. An
					// activity recreated meanwhile has no view to take it.
					_view?.RaiseScanResult (new ScanResult (data.Extras.GetString ("barcode")));
				}
			}
			else
			{
				// Other request codes go to the base class, which may have started those
				// activities itself.
				base.OnActivityResult(requestCode, resultCode, data);
			}
		}

	}
}

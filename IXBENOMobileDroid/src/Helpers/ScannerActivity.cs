using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Provider;

namespace IXBENO.Mobile.Droid.Helpers
{
	/// <summary>
	/// Takes a picture with the camera and reads the barcode in it. Finishes with Result.Ok and the text in the extra
	/// "barcode", or with Result.Canceled when no picture was taken or no barcode was found.
	/// </summary>
	[Activity(Label = "Scan Barcode")]
	public class ScannerActivity : Activity
	{
		private const int TakePictureRequest = 1;
		private Java.IO.File _picture;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			_picture = new Java.IO.File(FilesDir, "barcode.jpg");
			var intent = new Intent(MediaStore.ActionImageCapture);
			intent.PutExtra(MediaStore.ExtraOutput, Android.Net.Uri.FromFile(_picture));
			StartActivityForResult(intent, TakePictureRequest);
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			if (requestCode != TakePictureRequest)
			{
				return;
			}

			string barcode = null;
			if (resultCode == Result.Ok)
			{
				barcode = Decode(_picture.AbsolutePath);
				_picture.Delete();
			}

			if (string.IsNullOrEmpty(barcode))
			{
				SetResult(Result.Canceled);
			}
			else
			{
				var result = new Intent();
				result.PutExtra("barcode", barcode);
				SetResult(Result.Ok, result);
			}
			Finish();
		}

		private static string Decode(string path)
		{
			using (var bitmap = BitmapFactory.DecodeFile(path))
			{
				if (bitmap == null)
				{
					return null;
				}

				var pixels = new int[bitmap.Width * bitmap.Height];
				bitmap.GetPixels(pixels, 0, bitmap.Width, 0, 0, bitmap.Width, bitmap.Height);

				// ARGB ints in memory are BGRA bytes (little-endian).
				var bytes = new byte[pixels.Length * 4];
				Buffer.BlockCopy(pixels, 0, bytes, 0, bytes.Length);
				var source = new ZXing.RGBLuminanceSource(bytes, bitmap.Width, bitmap.Height, ZXing.RGBLuminanceSource.BitmapFormat.BGRA32);

				var reader = new ZXing.BarcodeReaderGeneric { AutoRotate = true };
				reader.Options.TryHarder = true;
				return reader.Decode(source)?.Text;
			}
		}
	}
}

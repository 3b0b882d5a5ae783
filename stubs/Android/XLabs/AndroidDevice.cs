// Stand-in for XLabs.Platform's Android part (AndroidDevice, its Display and MediaPicker): the display is the phone's
// screen; the media picker's camera takes the picture handed to the phone (Phone.NextCameraPicture).
using System;
using System.IO;
using System.Threading.Tasks;
using AndroidStandIn;
using XLabs.Platform.Services.Media;

namespace XLabs.Platform.Device
{
	public class AndroidDevice : IDevice
	{
		private static IDevice _currentDevice;

		private AndroidDevice()
		{
			Display = new Display(Android.App.Application.Context);
			MediaPicker = new MediaPicker();
		}

		public static IDevice CurrentDevice
		{
			get { return _currentDevice ?? (_currentDevice = new AndroidDevice()); }
		}

		public IDisplay Display { get; private set; }

		public IMediaPicker MediaPicker { get; private set; }
	}

	public class Display : IDisplay
	{
		public Display(Android.Content.Context context)
		{
			var metrics = context.Resources.DisplayMetrics;
			Height = metrics.HeightPixels;
			Width = metrics.WidthPixels;
			Xdpi = metrics.Xdpi;
			Ydpi = metrics.Ydpi;
			Scale = metrics.Density;
		}

		public int Height { get; private set; }
		public int Width { get; private set; }
		public double Xdpi { get; private set; }
		public double Ydpi { get; private set; }
		public double Scale { get; private set; }
	}
}

namespace XLabs.Platform.Services.Media
{
	public class MediaPicker : IMediaPicker
	{
		// The picture goes to Pictures/<Directory>/<Name> in the device storage (IMG_<time>.jpg when unnamed, made unique);
		// the task is canceled when the camera takes none.
		public Task<MediaFile> TakePhotoAsync(CameraMediaStorageOptions options)
		{
			var result = new TaskCompletionSource<MediaFile>();
			var folder = Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, "Pictures", options?.Directory ?? string.Empty);
			var name = options?.Name ?? "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".jpg";
			var path = Path.Combine(folder, name);
			for (var i = 1; File.Exists(path); i++)
				path = Path.Combine(folder, Path.GetFileNameWithoutExtension(name) + "_" + i + Path.GetExtension(name));

			// The camera is another activity: its picture comes back after the current UI work.
			UiThread.Post(() =>
			{
				if (Phone.TakePicture(path))
					result.SetResult(new MediaFile(path));
				else
					result.SetCanceled();
			});
			return result.Task;
		}
	}
}

// Stand-in for Xamarin.Forms.Platform.Android's platform services, headless: the phone's UI thread, its timers and
// animation ticker, named font sizes and colours, the screen, the system resources.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AndroidStandIn;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
	internal class AndroidPlatformServices : IPlatformServices
	{
		public bool IsInvokeRequired
		{
			get { return !UiThread.IsCurrent; }
		}

		/// <summary>
		/// Always light here, unlike Android, which reports the system's dark or light mode.
		/// </summary>
		public OSAppTheme RequestedTheme
		{
			get { return OSAppTheme.Light; }
		}

		public string RuntimePlatform
		{
			get { return Device.Android; }
		}

		public void BeginInvokeOnMainThread(Action action)
		{
			UiThread.Post(action);
		}

		public Ticker CreateTicker()
		{
			return new AndroidTicker();
		}

		public Assembly[] GetAssemblies()
		{
			return AppDomain.CurrentDomain.GetAssemblies();
		}

		public string GetHash(string input)
		{
			return GetMD5Hash(input);
		}

		public string GetMD5Hash(string input)
		{
			using (var md5 = MD5.Create())
			{
				var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
				var text = new StringBuilder(hash.Length * 2);
				foreach (var b in hash)
					text.Append(b.ToString("x2"));
				return text.ToString();
			}
		}

		// Android's text appearance sizes (sp).
		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
		{
			switch (size)
			{
				case NamedSize.Default:
					return typeof(Button).IsAssignableFrom(targetElementType) ? 14 : 18;
				case NamedSize.Micro:
					return 10;
				case NamedSize.Small:
					return 14;
				case NamedSize.Medium:
					return 18;
				case NamedSize.Large:
					return 22;
				case NamedSize.Body:
					return 16;
				case NamedSize.Caption:
					return 12;
				case NamedSize.Header:
					return 96;
				case NamedSize.Subtitle:
					return 16;
				case NamedSize.Title:
					return 24;
				default:
					throw new ArgumentOutOfRangeException(nameof(size));
			}
		}

		/// <summary>
		/// Every name gives Color.Default here, unlike Android, which looks up its named system
		/// colours.
		/// </summary>
		public Color GetNamedColor(string name)
		{
			return Color.Default;
		}

		public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
		{
			using (var client = new HttpClient())
			{
				var response = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
				if (!response.IsSuccessStatusCode)
					return null;
				return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
			}
		}

		// The app's own store (UriImageSource keeps its downloaded images there), a folder in the device storage.
		public IIsolatedStorageFile GetUserStoreForApplication()
		{
			return new IsolatedStorage(Path.Combine(Phone.StorageFolder, ".isolated"));
		}

		public void OpenUriAction(Uri uri)
		{
			throw new NotSupportedException("The stand-in phone has no other apps to open " + uri);
		}

		// As a Handler's PostDelayed on the main looper: the callback runs on the UI thread until it returns false.
		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			UiThread.PostDelayed(interval, () =>
			{
				if (callback())
					StartTimer(interval, callback);
			});
		}

		public void QuitApplication()
		{
			throw new NotSupportedException("The stand-in phone does not quit apps.");
		}

		// No native views to measure: text takes about 0.6 em a character on one line of 1.2 em.
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
		{
			string text = null;
			double fontSize = GetNamedSize(NamedSize.Default, view.GetType(), false);
			var label = view as Label;
			var button = view as Button;
			var entry = view as Entry;
			if (label != null)
			{
				text = label.Text;
				fontSize = label.FontSize;
			}
			else if (button != null)
			{
				text = button.Text;
				fontSize = button.FontSize;
			}
			else if (entry != null)
			{
				text = entry.Text ?? entry.Placeholder;
				fontSize = entry.FontSize;
			}
			var width = Math.Min((text ?? string.Empty).Length * fontSize * 0.6, widthConstraint);
			var height = Math.Min(text != null ? fontSize * 1.2 : 0, heightConstraint);
			return new SizeRequest(new Size(width, height));
		}
	}

	internal class AndroidDeviceInfo : DeviceInfo
	{
		private readonly Size _pixelScreenSize;
		private readonly Size _scaledScreenSize;
		private readonly double _scalingFactor;

		public AndroidDeviceInfo(global::Android.Util.DisplayMetrics metrics)
		{
			_pixelScreenSize = new Size(metrics.WidthPixels, metrics.HeightPixels);
			_scalingFactor = metrics.Density;
			_scaledScreenSize = new Size(metrics.WidthPixels / _scalingFactor, metrics.HeightPixels / _scalingFactor);
			// Set once from the metrics at start; nothing here updates it when the screen turns,
			// unlike Android, which follows configuration changes.
			CurrentOrientation = metrics.HeightPixels >= metrics.WidthPixels ? DeviceOrientation.Portrait : DeviceOrientation.Landscape;
		}

		public override Size PixelScreenSize
		{
			get { return _pixelScreenSize; }
		}

		public override Size ScaledScreenSize
		{
			get { return _scaledScreenSize; }
		}

		public override double ScalingFactor
		{
			get { return _scalingFactor; }
		}
	}

	internal class AndroidTicker : Ticker
	{
		private Timer _timer;
		private int _signalPending;

		// Signals go to the animations on the UI thread about 60 times a second while any animation runs.
		protected override void EnableTimer()
		{
			// A plain timer every 16 ms, not tied to screen frames as Android's animator-driven
			// ticker is; a tick that finds a signal still queued adds no second one.
			_timer = new Timer(_ =>
			{
				if (Interlocked.Exchange(ref _signalPending, 1) == 0)
					UiThread.Post(() =>
					{
						_signalPending = 0;
						SendSignals();
					});
			}, null, 0, 16);
		}

		protected override void DisableTimer()
		{
			_timer?.Dispose();
			_timer = null;
		}
	}

	internal class ResourcesProvider : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources()
		{
			// Empty here, unlike Android's provider, which fills the dictionary with the device
			// text styles behind Device.Styles.
			return new ResourceDictionary();
		}
	}

	internal class IsolatedStorage : IIsolatedStorageFile
	{
		private readonly string _root;

		public IsolatedStorage(string root)
		{
			_root = root;
			Directory.CreateDirectory(root);
		}

		private string Full(string path) => Path.Combine(_root, path);

		public Task CreateDirectoryAsync(string path)
		{
			Directory.CreateDirectory(Full(path));
			return Task.CompletedTask;
		}

		public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

		public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

		public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));

		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
	}
}

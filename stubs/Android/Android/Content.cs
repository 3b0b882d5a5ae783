// Stand-in for Mono.Android's Android.Content (Context, Intent), Android.Content.PM and Android.Content.Res.
using System;
using System.IO;
using Android.OS;
using Android.Util;
using AndroidStandIn;

namespace Android.Content
{
	public abstract class Context
	{
		// The app's private files folder: the phone's storage folder.
		public virtual Java.IO.File FilesDir
		{
			get
			{
				Directory.CreateDirectory(Phone.StorageFolder);
				return new Java.IO.File(Path.GetFullPath(Phone.StorageFolder));
			}
		}

		public virtual Android.Content.Res.Resources Resources
		{
			get { return Android.Content.Res.Resources.System; }
		}
	}

	public class Intent
	{
		private Bundle _extras;

		public Intent()
		{
		}

		public Intent(string action)
		{
			Action = action;
		}

		/// <summary>
		/// packageContext is ignored in this stub and only the type is kept, whereas Android builds
		/// the component from the context's package and the class.
		/// </summary>
		public Intent(Context packageContext, Type type)
		{
			ComponentType = type;
		}

		public virtual string Action { get; private set; }

		public virtual Bundle Extras
		{
			get { return _extras; }
		}

		internal Type ComponentType { get; private set; }

		public virtual Intent PutExtra(string name, string value)
		{
			(_extras ?? (_extras = new Bundle())).PutString(name, value);
			return this;
		}

		public virtual Intent PutExtra(string name, IParcelable value)
		{
			(_extras ?? (_extras = new Bundle())).PutParcelable(name, value);
			return this;
		}

		public override string ToString()
		{
			return "Intent { " + (Action != null ? "act=" + Action : "cmp=" + ComponentType) + " }";
		}
	}

	public class ActivityNotFoundException : Exception
	{
		public ActivityNotFoundException(string message) : base(message)
		{
		}
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges
	{
		Orientation = 128,
		ScreenSize = 1024
	}
}

namespace Android.Content.Res
{
	// The screen's orientation (Configuration.Orientation); it exists beside Android.Media.Orientation.
	public enum Orientation
	{
		Undefined = 0,
		Portrait = 1,
		Landscape = 2,
		Square = 3
	}

	public class Resources
	{
		// The stand-in phone's screen: 1080 x 1920 pixels at 480 dpi (density 3), default font scale.
		public static Resources System { get; } = new Resources(new DisplayMetrics
		{
			WidthPixels = 1080,
			HeightPixels = 1920,
			Density = 3f,
			ScaledDensity = 3f,
			Xdpi = 480f,
			Ydpi = 480f
		});

		private Resources(DisplayMetrics metrics)
		{
			DisplayMetrics = metrics;
		}

		public virtual DisplayMetrics DisplayMetrics { get; }
	}
}

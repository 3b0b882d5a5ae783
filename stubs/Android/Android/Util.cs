// Stand-in for Mono.Android's Android.Util (DisplayMetrics, TypedValue), Android.Views.View and the namespaces that
// MainActivity imports without using anything from them (Android.Runtime, Android.Widget).
using System;
using Android.Content;
using Android.Util;

namespace Android.Util
{
	public class DisplayMetrics
	{
		public int WidthPixels { get; set; }
		public int HeightPixels { get; set; }
		public float Density { get; set; }
		public float ScaledDensity { get; set; }
		public float Xdpi { get; set; }
		public float Ydpi { get; set; }
	}

	public enum ComplexUnitType
	{
		Px = 0,
		Dip = 1,
		Sp = 2,
		Pt = 3,
		In = 4,
		Mm = 5
	}

	public class TypedValue
	{
		public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
		{
			switch (unit)
			{
				case ComplexUnitType.Px:
					return value;
				case ComplexUnitType.Dip:
					return value * metrics.Density;
				case ComplexUnitType.Sp:
					return value * metrics.ScaledDensity;
				case ComplexUnitType.Pt:
					return value * metrics.Xdpi * (1.0f / 72);
				case ComplexUnitType.In:
					return value * metrics.Xdpi;
				case ComplexUnitType.Mm:
					return value * metrics.Xdpi * (1.0f / 25.4f);
				default:
					return 0;
			}
		}
	}
}

namespace Android.Views
{
	public class View
	{
		public View(Context context)
		{
			Context = context;
		}

		public virtual Context Context { get; }
	}
}

namespace Android.Widget
{
	/// <summary>
	/// Here this holds no children and lays nothing out, unlike Android's FrameLayout, which is a
	/// ViewGroup.
	/// </summary>
	public class FrameLayout : Android.Views.View
	{
		public FrameLayout(Context context) : base(context)
		{
		}
	}
}

namespace Android.Runtime
{
	[AttributeUsage(AttributeTargets.All)]
	public sealed class PreserveAttribute : Attribute
	{
	}
}
